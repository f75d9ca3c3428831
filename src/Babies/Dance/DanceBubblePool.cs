/*
 * Bubble pool type; its entire behaviour comes from the generic base.
 */
using UnityEngine;

using TalveLio;

namespace Babies.Dance
{
public class DanceBubblePool : AbstractComponentPool<DanceBubble>
{

}
}
