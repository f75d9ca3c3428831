/*
 * The dress scene's body reuses IdleBodyBehaviour and adds nothing of its own.
 */
using UnityEngine;
using BabyPuppet ;

namespace Babies.Dress
{
    public class DressBodyBehaviour : IdleBodyBehaviour
    {
    }
}
