/*
 * Scroll rect whose drag events are ignored while locked; locking also ends any drag already in
 * progress.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LockableScrollRect : ScrollRect
{

		bool dragLock;

		public override void OnBeginDrag (PointerEventData eventData)
		{
				if (dragLock) {
						return;
				}

				base.OnBeginDrag (eventData);
		}

		public override void OnEndDrag (PointerEventData eventData)
		{
				if (dragLock) {
						return;
				}

				base.OnEndDrag (eventData);
		}

		public override void OnDrag (PointerEventData eventData)
		{
				if (dragLock) {
						return;
				}

				base.OnDrag (eventData);
		}

		public void LockDrag ()
		{
				dragLock = true;

				// abort the current drag operation
				var mouseUpEvent = new PointerEventData (EventSystem.current);
				// Calls the base handler directly because the overridden one would return early
				// now that the lock is set.
				base.OnEndDrag (mouseUpEvent);
		}

		public void UnlockDrag ()
		{
				dragLock = false;
		}
}
