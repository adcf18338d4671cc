/*
 * Looks up each named Unity layer's index once, in the static constructor that runs before any
 * member is first used, and derives a one-bit mask for each layer. Callers OR masks together so
 * one physics query covers several layers, as the node map does with the world and prop masks.
 */
using UnityEngine;

/// <summary>
/// Globally accesible static class for finding out a specific gameobject's layer, and the bitmask for setting scans, which is (1 << the layer)
/// </summary>
public static class LayerPresets
{
    static LayerPresets()
    {
        // NameToLayer returns -1 for a name that isn't defined in the project's layer settings.
        World = LayerMask.NameToLayer("World");
        Player = LayerMask.NameToLayer("Player");
        Corpse = LayerMask.NameToLayer("Corpse");
        Monster = LayerMask.NameToLayer("Monster");
        Prop = LayerMask.NameToLayer("Prop");
        Door = LayerMask.NameToLayer("Door");
        Distortion = LayerMask.NameToLayer("Distortion");
        UI = LayerMask.NameToLayer("UI");
        Sound = LayerMask.NameToLayer("Sound");
        NetworkPrediction = LayerMask.NameToLayer("NetworkPrediction");

        // The masks must be set after the indices they shift. For example, layer 9 gives 1 << 9 =
        // 512, while an index of -1 gives 1 << 31, because C# uses only the low five bits of an
        // int shift count.
        WorldMask = 1 << World;
        PlayerMask = 1 << Player;
        CorpseMask = 1 << Corpse;
        MonsterMask = 1 << Monster;
        PropMask = 1 << Prop;
        DoorMask = 1 << Door;
        DistortionMask = 1 << Distortion;
        UIMask = 1 << UI;
        SoundMask = 1 << Sound;
        NetworkPredictionMask = 1 << NetworkPrediction;
    }

    #region Our Layer Presets (can access them anywhere through 'LayerPresets.World', for example)
    /// <summary>
    /// With private setters, only the static constructor can assign these values.
    /// </summary>
    public static int World { get; private set; }
    public static int Player { get; private set; }
    public static int Corpse { get; private set; }
    public static int Monster { get; private set; }
    public static int Prop { get; private set; }
    public static int Door { get; private set; }
    public static int Distortion { get; private set; }
    public static int UI { get; private set; }
    public static int Sound { get; private set; }
    public static int NetworkPrediction { get; private set; }
    #endregion

    #region Layer bitmasks - can access them anywhere through 'LayerPresets.WorldMask', for example
    public static int WorldMask { get; private set; }
    public static int PlayerMask { get; private set; }
    public static int CorpseMask { get; private set; }
    public static int MonsterMask { get; private set; }
    public static int PropMask { get; private set; }
    public static int DoorMask { get; private set; }
    public static int DistortionMask { get; private set; }
    public static int UIMask { get; private set; }
    public static int SoundMask { get; private set; }
    public static int NetworkPredictionMask { get; private set; }
    #endregion
}
