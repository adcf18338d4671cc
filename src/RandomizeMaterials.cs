using System;
using UnityEngine;

public class RandomizeMaterials : MonoBehaviour
{
    [SerializeField] MaterialAliasSet[] _aliasSets;

    public void Randomize()
    {
        // Grab all mesh renderers underneath this game object
        MeshRenderer[] renderers = GetComponentsInChildren<MeshRenderer>();
        
        // Map each type of source material to its alias set
        var materialSetMapping = new System.Collections.Generic.Dictionary<Material, MaterialAliasSet>();
        // Cache the chosen replacement for each source material so every renderer gets the same one
        var materialReplacements = new System.Collections.Generic.Dictionary<Material, Material>();
        foreach ( MaterialAliasSet aliasSet in _aliasSets ) {
            materialSetMapping[aliasSet.sourceMaterial] = aliasSet;
        }

        // Loop through all mesh renderers
        foreach ( MeshRenderer renderer in renderers ) {
            // Grab the array of materials listed on this renderer
            Material[] materials = renderer.sharedMaterials;
            bool hasChanges = false;

            for ( int i = 0; i < materials.Length; i++ ) {
                // An empty material slot is left as it is
                if ( materials[i] == null ) {
                    continue;
                }
                if ( materialReplacements.ContainsKey( materials[i] ) ) {
                    // Reuse the replacement already chosen for this material
                    materials[i] = materialReplacements[materials[i]];
                    hasChanges = true;
                }
                // Check to see if this material is in the set and attempt to replace it with an alias
                else if ( materialSetMapping.ContainsKey( materials[i] ) ) {
                    MaterialAliasSet aliasSet = materialSetMapping[materials[i]];
                    Material replacementMaterial = aliasSet.GetReplacementMaterial();
                    materialReplacements[materials[i]] = replacementMaterial;
                    materials[i] = replacementMaterial;
                    hasChanges = true;
                }
            }

            if ( hasChanges ) {
                renderer.sharedMaterials = materials;
            }
        }
    }

    [Serializable]
    public class MaterialAlias
    {
        public Material replacementMaterial;
        public float aliasWeight = 1;
    }
    
    [Serializable]
    public class MaterialAliasSet
    {
        public Material sourceMaterial;
        public MaterialAlias[] aliases;
        public float sourceWeight = 1;

        public Material GetReplacementMaterial()
        {
            // Random percentage of normal material vs replacement materials
            float totalWeight = sourceWeight;
            foreach ( MaterialAlias alias in aliases ) {
                totalWeight += alias.aliasWeight;
            }

            // Pick a random material based on the aliase's material percentages
            float randomValue = UnityEngine.Random.Range( 0f, totalWeight );
            if ( randomValue < sourceWeight ) {
                return sourceMaterial;
            }
            randomValue -= sourceWeight;


            foreach ( MaterialAlias alias in aliases ) {
                if ( randomValue < alias.aliasWeight ) {
                    return alias.replacementMaterial;
                }
                randomValue -= alias.aliasWeight;
            }

            // Seriously this shouldn't happen
            return sourceMaterial;
        }
    }
}
