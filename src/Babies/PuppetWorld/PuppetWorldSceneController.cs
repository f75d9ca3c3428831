/*
 * A puppet world scene controller that adds nothing to its base.
 */
namespace Babies.PuppetWorld
{
public class PuppetWorldSceneController : SagoApp.BaseSceneController
{
}
}
