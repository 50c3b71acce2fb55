// Stand-in for the Unity engine's UI (UnityEngine.UI, Canvas, CanvasRenderer): components that only keep their state.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public class Canvas : Behaviour
	{
	}

	public class CanvasRenderer : Component
	{
		float alpha = 1f;

		public void SetAlpha(float alpha)
		{
			this.alpha = alpha;
		}

		public float GetAlpha()
		{
			return alpha;
		}
	}
}

namespace UnityEngine.UI
{
	public abstract class Graphic : MonoBehaviour
	{
		public Color color = Color.white;
	}

	public class Text : Graphic
	{
		public string text = "";
	}

	public class Image : Graphic
	{
		public Sprite sprite;
	}

	public class Button : MonoBehaviour
	{
		public class ButtonClickedEvent : UnityEvent
		{
		}

		public ButtonClickedEvent onClick = new ButtonClickedEvent();
		public bool interactable = true;
	}

	public class Slider : MonoBehaviour
	{
		public class SliderEvent : UnityEvent<float>
		{
		}

		public SliderEvent onValueChanged = new SliderEvent();
		float m_Value;

		// As Unity: setting a different value calls onValueChanged.
		public float value {
			get { return m_Value; }
			set {
				if (m_Value == value) {
					return;
				}
				m_Value = value;
				onValueChanged.Invoke(value);
			}
		}
	}

	public class Toggle : MonoBehaviour
	{
		public bool isOn;
	}

	public class InputField : MonoBehaviour
	{
		public enum ContentType
		{
			Standard,
			Autocorrected,
			Password
		}

		public string text = "";
		public ContentType contentType;
		public TouchScreenKeyboardType keyboardType;
		public bool multiLine;
		public Graphic placeholder;
	}

	public class ScrollRect : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		public RectTransform content;
		bool dragging;

		public virtual void OnBeginDrag(PointerEventData eventData)
		{
			dragging = true;
		}

		// Vertical scrolling only: the content follows the pointer while a drag is on.
		public virtual void OnDrag(PointerEventData eventData)
		{
			if (!dragging || content == null) {
				return;
			}
			Vector2 p = content.anchoredPosition;
			content.anchoredPosition = new Vector2(p.x, p.y + eventData.delta.y);
		}

		public virtual void OnEndDrag(PointerEventData eventData)
		{
			dragging = false;
		}

		// There is no inertia, so nothing keeps moving.
		public void StopMovement()
		{
		}
	}

	// Stands in for a ContentSizeFitter over a vertical layout: each frame, its RectTransform gets the height of its
	// active children and they are laid out top-down.
	public class ContentSizeFitter : MonoBehaviour
	{
		void Update()
		{
			RectTransform rect = GetComponent<RectTransform>();
			if (rect == null) {
				return;
			}
			float height = 0f;
			for (int i = 0; i < rect.childCount; ++i) {
				RectTransform child = rect.GetChild(i) as RectTransform;
				if (child == null || !child.gameObject.activeSelf) {
					continue;
				}
				child.anchoredPosition = new Vector2(child.anchoredPosition.x, -height);
				height += child.sizeDelta.y;
			}
			rect.sizeDelta = new Vector2(rect.sizeDelta.x, height);
		}
	}
}
