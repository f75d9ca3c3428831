namespace Babies.PuppetWorld
{
  using System.Collections.Generic;

  using UnityEngine;

/// <summary>
/// An endless strip made of tiles that are toggled and moved by whole strip widths to stay around
/// the camera.
/// </summary>
public class PuppetWorld : BaseScroll
{
  private List<Baby>
    m_Babies;

  private List<PuppetWorldTile>
    m_Tiles;

  private float
    m_Width;

  public List<Baby>
    Babies
  {
    get
    {
      m_Babies = m_Babies ?? new List<Baby>(GetComponentsInChildren<Baby>());
      return m_Babies;
    }
  }

  public List<BabySocket>
    EnabledSockets
  {
    get
    {
      return GetEnabledSockets();
    }
  }

  // Left tile when facing forward.
  private PuppetWorldTile
    LeftTile { get { return Tiles[LeftIndex]; } }

  // Right tile when facing forward.
  private PuppetWorldTile
    RightTile { get { return Tiles[RightIndex]; } }

  private List<PuppetWorldTile>
    Tiles
  {
    get
    {
      m_Tiles = m_Tiles ?? new List<PuppetWorldTile>(GetComponentsInChildren<PuppetWorldTile>());
      return m_Tiles;
    }
  }

  private float
    TileWidth
  {
    get
    {
      return PuppetWorldTile.Size.x;
    }
  }

  public override float
    Width
  {
    get
    {
      // Cached after the first positive value; with no tiles it is zero and recomputed each time.
      m_Width=m_Width>0.0f?m_Width:Tiles.Count*TileWidth;
      return m_Width;
    }
  }

  public void
    WrapBabies()
  {
    foreach (Baby
      baby in Babies)
    {
      WrapBaby(baby);
    }
  }

  public void
    WrapBaby(Baby baby)
  {
    // Shifts by a whole number of strip widths so the baby lands in the copy nearest the camera;
    // with width 22.72 and delta 30, it moves one width.
    var
      delta=CameraRect.center.x-baby.Transform.position.x;
    Vector3
      shift=Mathf.RoundToInt(delta/Width)*Width*Vector3.right;
    baby.Transform.position+=shift;
  }

  private void
    Start()
  {
    // ApplyScroll is called again because the setter skips it when the wrapped value equals the
    // current zero scroll.
    Scroll=WorldPointToScroll(CameraRect.center);
    ApplyScroll();
  }

  protected override void
    ApplyScroll()
  {
    base.ApplyScroll();
    UpdateTiles();
  }

  private void
    UpdateTiles()
  {
    // Disabling first lets the enable pass win for any tile the two ranges share when the view
    // covers nearly the whole strip.
    DisableOffScreenTiles();
    EnableOnScreenTiles();
  }

  private void
    DisableOffScreenTiles()
  {
    // The range runs from just past the right visible tile round to the left visible tile,
    // wrapping through index zero.
    int
      min=TileIndex(RightIndex+1), // Include one tile passed the right edge all the way reverse around to the left edge.
      max=LeftIndex;

    // Disable.
    for (int
      i=min;
      i!=max;
      i=TileIndex(++i)
    )
    {
      DisableTile(Tiles[i]);
      // Moving tiles while hidden keeps their positions near the camera for when they come back.
      WrapTile(Tiles[i]);
    }
  }

  private void
    EnableOnScreenTiles()
  {
    int
      min=LeftIndex,
      max=TileIndex(RightIndex+1); // Include one tile passed the right edge all the way reverse around to the left edge.

    // Enable; the left tile always shows, so a view over every slot (max equal to min) enables them all.
    int
      i=min;
    do
    {
      EnableTile(Tiles[i]);
      WrapTile(Tiles[i]);
      i=TileIndex(++i);
    }
    while (i!=max);
  }

  private void
    DisableTile(PuppetWorldTile tile)
  {
    tile.gameObject.SetActive(false);
  }

  private void
    EnableTile(PuppetWorldTile tile)
  {
    tile.gameObject.SetActive(true);
  }

  private void
    WrapTile(PuppetWorldTile tile)
  {
    var
      delta=CameraRect.center.x-tile.Center.x;
    Vector3
      shift=Mathf.RoundToInt(delta/Width)*Width*Vector3.right;
    tile.Transform.position+=shift;
  }

  private List<BabySocket>
    GetEnabledSockets()
  {
    var
      output=new List<BabySocket>();
    int
      min=LeftIndex,
      max=TileIndex(RightIndex+1); // Include one tile passed the right edge all the way reverse around to the left edge.

    // As in EnableOnScreenTiles, max equal to min means every tile.
    int
      i=min;
    do
    {
      var
        tile=Tiles[i];
      if (tile.Socket)
      {
        output.Add(tile.Socket);
      }
      i=TileIndex(++i);
    }
    while (i!=max);

    return output;
  }

  /// <summary>
  /// Floor keeps negative offsets in the tile to their left, then TileIndex folds them into range.
  /// </summary>
  private int
    TileIndexAt(float localX)
  {
    return TileIndex(Mathf.FloorToInt(localX/TileWidth));
  }

  private int
    TileIndex(int i)
  {
    // C# remainder keeps the sign, so -1 with 4 tiles becomes -1 and is corrected to 3.
    i%=Tiles.Count;
    i+=(i<0)?Tiles.Count:0;
    return i;
  }

  private int
    LeftIndex
  {
    get
    {
      // Offsets are measured from the strip origin, so these indices follow scrolling.
      return TileIndexAt(CameraRect.min.x-Transform.position.x);
    }
  }

  private int
    RightIndex
  {
    get
    {
      return TileIndexAt(CameraRect.max.x-Transform.position.x);
    }
  }
}
}
