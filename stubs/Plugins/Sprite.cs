// Stands in for the GUI kit (SpriteManager 2): a plain sprite on its own material.
public class Sprite : SpriteBase
{
}
