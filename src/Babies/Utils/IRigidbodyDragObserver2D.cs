namespace Babies.Utils
{
	// Told by the RigidbodyDrag2D on its own GameObject of each drag's begin, moves and end.
	public interface IRigidbodyDragObserver2D
	{
		void OnDragBegan2D(RigidbodyDrag2D drag);
		void OnDragMoved2D(RigidbodyDrag2D drag);
		void OnDragEnded2D(RigidbodyDrag2D drag);
		void OnDragCancelled2D(RigidbodyDrag2D drag);
	}
}
