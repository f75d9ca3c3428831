/*
 * A fixed-size tile, 11.36 units wide and extending 6.4 units downward, with lazily cached lookups
 * for its transform and any child socket.
 */
namespace Babies.PuppetWorld
{
using UnityEngine;

public class PuppetWorldTile : MonoBehaviour
{
  private BabySocket m_Socket;
  private Transform m_Transform;

  public static Vector2
    Size
    {
      get
      {
        // 2*2048/180=22.76, 2*1024/180=11.36, 2*576/180=6.4
        return 11.36f*Vector3.right+6.4f*Vector3.down;
      }
    }

  public Vector2
    Center
    {
      get
      {
        // Size.y is negative, so the centre lies below and to the right of the position. The
        // position is therefore the tile's top-left corner.
        return (Vector2)Transform.position
               +0.5f*Size;
      }
    }

  public BabySocket
    Socket
    {
      get
      {
        m_Socket=m_Socket??GetComponentInChildren<BabySocket>();
        return m_Socket;
      }
    }

  public Transform
    Transform
    {
      get
      {
        m_Transform=m_Transform??GetComponent<Transform>();
        return m_Transform;
      }
    }
}
}
