// Stands in for the GUI kit (SpriteManager 2): a sprite packed into an atlas.
public class PackedSprite : AutoSpriteBase
{
}
