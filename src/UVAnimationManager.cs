/*
 * Keeps one animated copy of each source material, shared through a reference count, and moves
 * that copy's texture offsets every frame. Callers pass a source material to Add and receive the
 * shared copy. Remove takes the copy back, decrements the count and returns the source material it
 * came from. The dictionary is keyed by source material, so Remove and GetAnimatedMaterial scan
 * the entries to match a copy. The singleton's Update drives every entry's own Update.
 */
using System.Collections.Generic;
using UnityEngine;
public class UVAnimationManager : AutoSingletonBehaviour<UVAnimationManager>
{
    public enum AnimationType
    {
        RandomHorizontal,
        Frame,
        Scroll,
    }

    public class AnimatedMaterial
    {
        public Material sourceMaterial;
        public Material material;
        public int refCount;
        public AnimationType animationType;

        /// <summary>
        /// In Frame mode this is the offset added per step; in Scroll mode it is the offset per
        /// second; RandomHorizontal ignores it.
        /// </summary>
        public Vector2 frameOffset;
        public float frameDuration;

        private Vector2 _currentOffset;
        private float _currentFrameTime;

        public AnimatedMaterial(Material source, AnimationType animationType)
        {
            sourceMaterial = source;
            // Offsets are written only to this copy, so the source material's own offsets stay as
            // they were.
            material = new Material(source);
            refCount = 0;

            _currentOffset = Vector2.zero;
            _currentFrameTime = 0;
            this.animationType = animationType;
        }

        private void SetOffset(Vector2 offset)
        {
            // The main and illumination textures receive the same offset so that they stay
            // aligned.
            material.SetTextureOffset("_MainTex", offset);
            material.SetTextureOffset("_Illum", offset);
        }

        public void Update()
        {
            switch(animationType)
            {
                case AnimationType.RandomHorizontal:
                    // Picks a random horizontal offset between 0 and 1 every frame and keeps the
                    // vertical offset at 0.
                    SetOffset(new Vector2(Random.Range(0, 1f), 0)); 
                    break;
                case AnimationType.Frame:
                    // The timer counts down by deltaTime. Once it drops below zero, one step is
                    // taken and frameDuration is added back. Starting from 0, the first frame only
                    // subtracts time and the next frame steps, so with frameDuration 0.1 steps
                    // come roughly every 0.1 s plus one frame.
                    if(_currentFrameTime < 0)
                    {
                        _currentFrameTime += frameDuration;

                        _currentOffset += frameOffset;
                        // Subtracting the floor wraps each component into [0,1); for example, 1.25
                        // becomes 0.25 and -0.25 becomes 0.75.
                        _currentOffset.x -= Mathf.Floor(_currentOffset.x);
                        _currentOffset.y -= Mathf.Floor(_currentOffset.y);
                        SetOffset(_currentOffset);
                    }
                    else
                    {
                        _currentFrameTime -= Time.deltaTime;
                    }
                    break;
                case AnimationType.Scroll:
                    // Scroll moves by frameOffset scaled by frame time, so the speed is in offsets
                    // per second, and then wraps the same way.
                    _currentOffset += frameOffset * Time.deltaTime;
                    _currentOffset.x -= Mathf.Floor(_currentOffset.x);
                    _currentOffset.y -= Mathf.Floor(_currentOffset.y);
                    SetOffset(_currentOffset);
                    break;
            }
        }

    }
    
    /// <summary>
    /// Maps each source material to its shared animated copy.
    /// </summary>
    Dictionary<Material, AnimatedMaterial> _animatedMaterials;

    public override void Awake()
    {
        base.Awake();
        // Only the instance that is the singleton creates the dictionary; any other instance keeps
        // it null.
        if(this == instance)
        {
            _animatedMaterials = new Dictionary<Material, AnimatedMaterial>();
        }
    }

    public Material Add(Material material, AnimationType animationType, Vector2 frameOffset, float frameDuration)
    {
        // Check if it exists
        if(!_animatedMaterials.ContainsKey(material))
        {
            AnimatedMaterial animatedMaterial = new AnimatedMaterial(material, animationType);
            animatedMaterial.frameDuration = frameDuration;
            animatedMaterial.frameOffset= frameOffset;
            _animatedMaterials[material] = animatedMaterial;
        }
        else
        {
            // On a mismatch the existing entry keeps its original type, offset and duration; the
            // mismatch is only logged and the same copy is still returned.
            if(_animatedMaterials[material].animationType != animationType)
            {
                DebugUtils.LogError(material.name + " already animated with a different animation type");
            }
            if(_animatedMaterials[material].frameOffset != frameOffset ||
                _animatedMaterials[material].frameDuration != frameDuration)
            {
                DebugUtils.LogWarning(material.name + " already animated with a different animation offset / duration");
            }
        }

        // Each Add raises the count by one, so each Add needs one matching Remove before the entry
        // is dropped.
        _animatedMaterials[material].refCount++;
        return _animatedMaterials[material].material;
    }

    public Material Add(Material material, AnimationType animationType)
    {
        // Check if it exists
        if(!_animatedMaterials.ContainsKey(material))
        {
            // Entries created by this overload keep frameOffset at zero and frameDuration at 0.
            AnimatedMaterial animatedMaterial = new AnimatedMaterial(material, animationType);
            _animatedMaterials[material] = animatedMaterial;
        }
        else if(_animatedMaterials[material].animationType != animationType)
        {
            DebugUtils.LogError(material.name + " already animated with a different animation type. Requested " + animationType + " and has " + _animatedMaterials[material].animationType);
        }

        _animatedMaterials[material].refCount++;
        return _animatedMaterials[material].material;
    }

    public Material Remove(Material material)
    {
        // Keys are source materials, so the copy passed in has to be found by comparing each
        // entry's material.
        foreach(Material mat in _animatedMaterials.Keys)
        {
            AnimatedMaterial ani = _animatedMaterials[mat];
            if(ani.material == material)
            {
                ani.refCount--;
                if (ani.refCount == 0)
                {
                    // When the count reaches zero the entry is dropped, and a later Add for the
                    // same source builds a fresh copy with reset offsets.
                    _animatedMaterials.Remove(ani.sourceMaterial);
                }
                return mat;
            }
        }
        DebugUtils.LogWarning("Material " + material + " is not animated");

        // A material that is not tracked is returned unchanged, after a warning.
        return material;
    }

    public AnimatedMaterial GetAnimatedMaterial(Material material)
    {
        // Accepts either a source material through direct lookup or an animated copy through a
        // scan, and returns null if neither matches.
        if(_animatedMaterials.ContainsKey(material))
        {
            return _animatedMaterials[material];
        }

        foreach(Material mat in _animatedMaterials.Keys)
        {
            AnimatedMaterial ani = _animatedMaterials[mat];
            if(ani.material == material)
            {
                return ani;
            }
        }

        return null;
    }

    void Update()
    {
        // Advances every tracked entry once per frame of this behaviour.
        foreach( AnimatedMaterial ani in _animatedMaterials.Values)
        {
            ani.Update();
        }
    }
}
