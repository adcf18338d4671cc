// Stands in for the GUI kit (SpriteManager 2): a sprite drawn from a texture.
public abstract class SpriteBase : SpriteRoot
{
}
