/*
 * Serializable holder for a list of FaceExpression values; a new collection starts with an empty
 * list rather than null.
 */
namespace BabyPuppet
{

    using System;
    using System.Collections.Generic;
    using UnityEngine;

    [Serializable]
    public class FaceExpressionCollection
    {

        [SerializeField]
        public List<FaceExpression> Values;

        public FaceExpressionCollection()
        {
            Values = new List<FaceExpression>();
        }

    }

}
