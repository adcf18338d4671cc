/*
 * Estimates the colour of light reaching a point along a given normal. It does this by evaluating
 * the light probes interpolated at that point and then adding the scene ambient colour.
 */
using UnityEngine;

public static class LightUtils
{
    public static Color SampleLight( Renderer sampleRenderer, Vector3 position, Vector3 normal )
    {
        // With no renderer to interpolate for, or no probes in the scene, the light is treated as
        // plain white.
        if ( sampleRenderer == null || LightmapSettings.lightProbes == null )
        {
            return Color.white;
        }

        // Nine coefficients with red, green and blue interleaved, so channel c of coefficient k is
        // at index 3k+c.
        float[] sphericalHarmonics = new float[27];
        LightmapSettings.lightProbes.GetInterpolatedLightProbe( position, sampleRenderer, sphericalHarmonics );
        Vector4 lighting;

        lighting.x = sphericalHarmonics[0];
        lighting.y = sphericalHarmonics[1];
        lighting.z = sphericalHarmonics[2];
        lighting.w = 1;

        // Linear terms, weighted by the x, y and z components of the normal.
        lighting.x += sphericalHarmonics[3  ] * normal.x + sphericalHarmonics[6 ] * normal.y + sphericalHarmonics[9 ] * normal.z;
        lighting.y += sphericalHarmonics[4  ] * normal.x + sphericalHarmonics[7 ] * normal.y + sphericalHarmonics[10] * normal.z;
        lighting.z += sphericalHarmonics[5  ] * normal.x + sphericalHarmonics[8 ] * normal.y + sphericalHarmonics[11] * normal.z;

        // Quadratic terms built from products of the normal's components, each paired with its own
        // coefficient.
        Vector4 quads = new Vector4( normal.x * normal.y, normal.y * normal.z, normal.z * normal.z, normal.z * normal.x );

        lighting.x += sphericalHarmonics[12] * quads.x + sphericalHarmonics[15] * quads.y + sphericalHarmonics[18] * quads.z + sphericalHarmonics[21] * quads.w;
        lighting.y += sphericalHarmonics[13] * quads.x + sphericalHarmonics[16] * quads.y + sphericalHarmonics[19] * quads.z + sphericalHarmonics[22] * quads.w;
        lighting.z += sphericalHarmonics[14] * quads.x + sphericalHarmonics[17] * quads.y + sphericalHarmonics[20] * quads.z + sphericalHarmonics[23] * quads.w;

        // Example: for normal (0,1,0) every quads term is 0 and quadOfX is -1, so red becomes
        // sh[0]+sh[6]-sh[24].
        float quadOfX = normal.x * normal.x - normal.y * normal.y;

        lighting.x += sphericalHarmonics[24] * quadOfX;
        lighting.y += sphericalHarmonics[25] * quadOfX;
        lighting.z += sphericalHarmonics[26] * quadOfX;

        // Alpha comes out as the ambient alpha plus 1, because w is set to 1.
        return RenderSettings.ambientLight + (Color)lighting;
    }
}
