// Stands in for the GUI kit (SpriteManager 2): a sprite that takes its frames from an atlas.
public abstract class AutoSpriteBase : SpriteBase
{
}
