// Stand-in for the Unity engine: LayerMask, a bit mask of layers, and the table of layer names.
namespace UnityEngine
{
	public struct LayerMask
	{
		// Layer names by index 0..31; the host names the user layers (8..31) by setting entries or the whole array.
		public static string[] layerNames = new string[32]
		{
			"Default", "TransparentFX", "Ignore Raycast", "", "Water", "", "", "",
			"", "", "", "", "", "", "", "",
			"", "", "", "", "", "", "", "",
			"", "", "", "", "", "", "", ""
		};

		int m_Mask;

		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName) || layerNames == null) return -1;
			for (int i = 0; i < layerNames.Length && i < 32; i++)
				if (layerNames[i] == layerName) return i;
			return -1;
		}

		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
		public static implicit operator LayerMask(int intVal) { LayerMask mask = new LayerMask(); mask.m_Mask = intVal; return mask; }
	}
}
