/*
 * Stores, for each FacePartAnimationKey, one mesh animation and one marker animation in two
 * parallel lists indexed by the key's integer value. It also builds, on demand, a bezier path
 * through a marker animation's frame positions. The constructor pads both lists with nulls to one
 * slot per key name, so every key has a slot even when nothing is assigned. Paths are built the
 * first time a key is asked for and kept in a dictionary that is not serialized.
 */
namespace BabyPuppet
{

    using System;
    using UnityEngine;
    using System.Collections.Generic;
    using MelvoRo;

    [Serializable]
    public class FacePartAnimation
    {

        [SerializeField]
        public List<MeshAnimation> MeshAnimations;
        [SerializeField]
        public List<MarkerAnimation> MarkerAnimations;
        private Dictionary<FacePartAnimationKey, BezierPath> m_MarkerBeziers;

        public FacePartAnimation()
        {
            MeshAnimations = new List<MeshAnimation>();
            // Indexing by (Int32)key below relies on the enum values running from zero with no
            // gaps; a key whose value is at or past the name count would be out of range.
            while (MeshAnimations.Count < Enum.GetNames(typeof(FacePartAnimationKey)).Length)
            {
                MeshAnimations.Add(null);
            }
            MarkerAnimations = new List<MarkerAnimation>();
            while (MarkerAnimations.Count < Enum.GetNames(typeof(FacePartAnimationKey)).Length)
            {
                MarkerAnimations.Add(null);
            }
        }

        public MeshAnimation GetMeshAnimation(FacePartAnimationKey key)
        {
            return MeshAnimations[(Int32)key];
        }

        public void SetMeshAnimation(FacePartAnimationKey key, MeshAnimation value)
        {
            MeshAnimations[(Int32)key] = value;
        }

        public MarkerAnimation GetMarkerAnimation(FacePartAnimationKey key)
        {
            return MarkerAnimations[(Int32)key];
        }

        public void SetMarkerAnimation(FacePartAnimationKey key, MarkerAnimation value)
        {
            MarkerAnimations[(Int32)key] = value;
        }

        public BezierPath GetMarkerBezier(FacePartAnimationKey key)
        {
            // The result is cached even when it is null, so a key without a marker animation is
            // not checked again; a path, once built for a key, is returned for that key from then
            // on.
            if (!MarkerBeziers.ContainsKey(key))
            {
                MarkerBeziers.Add(key, CreateMarkerBeziers(key));
            }
            return MarkerBeziers[key];
        }

        private Dictionary<FacePartAnimationKey, BezierPath> MarkerBeziers
        {
            get
            {
                if (m_MarkerBeziers == null)
                {
                    // Created on first use rather than in the constructor.
                    m_MarkerBeziers = new Dictionary<FacePartAnimationKey, BezierPath>();
                }
                return m_MarkerBeziers;
            }
        }
        private BezierPath CreateMarkerBeziers(FacePartAnimationKey key)
        {
            BezierPath markerBezier = null;

            MarkerAnimation markerAnimation = GetMarkerAnimation(key);
            if (markerAnimation)
            {
                List<Vector2> markerPoints = new List<Vector2>();
                // Only frame positions feed the path; the frames' rotation, skew and scale play no
                // part in it.
                foreach (MarkerAnimationFrame markerFrame in markerAnimation.Frames)
                {
                    markerPoints.Add(markerFrame.Position);
                }

                markerBezier = new BezierPath();
                markerBezier.Interpolate(markerPoints, .5F);
            }

            return markerBezier;
        }

    }

}
