namespace Babies.Play
{
	// The scene's events; each name is also the name of the puppet's face behaviour that reacts to it.
	public enum PlaytimeEvent
	{
		Idle,
		OnBored,
		OnToyDraggedFromFloor,
		OnToyDraggedFromSpawner,
		OnToyDraggedFromContainer,
		OnToyDraggedFromHand,
		OnToyAddedToHand,
		OnHandsFull,
		OnPoke,
		OnToyRemovedFromSpawner,
		OnToyThrownOffScreen,
		OnBombFired
	}
}
