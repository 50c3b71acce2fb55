// Stand-in for the Unity engine: UnityEngine.EventSystems (the event system and the drag events a ScrollRect takes).
namespace UnityEngine.EventSystems
{
	// Not a component here: there is always exactly one, so current is never null.
	public class EventSystem
	{
		public static EventSystem current { get; } = new EventSystem();

		// The host says whether the pointer is over UI through Engine.PointerOverUI.
		public bool IsPointerOverGameObject(int pointerId)
		{
			return Engine.PointerOverUI;
		}
	}

	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem)
		{
		}
	}

	public class PointerEventData : BaseEventData
	{
		public Vector2 delta;
		public Vector2 position;

		public PointerEventData(EventSystem eventSystem) : base(eventSystem)
		{
		}
	}

	public interface IBeginDragHandler
	{
		void OnBeginDrag(PointerEventData eventData);
	}

	public interface IDragHandler
	{
		void OnDrag(PointerEventData eventData);
	}

	public interface IEndDragHandler
	{
		void OnEndDrag(PointerEventData eventData);
	}
}
