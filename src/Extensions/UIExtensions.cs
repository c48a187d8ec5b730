/*
 * Fluent helpers for Unity UI: replacing button listeners, adding EventTrigger entries, simulating
 * pointer clicks and forcing layout rebuilds. Each returns its target so calls can chain. The
 * click simulations build a PointerEventData for the current EventSystem and call OnPointerClick
 * directly. The handlers are either those found in a component's hierarchy or the first one hit by
 * a raycast at a RectTransform's position.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Extensions
{
    public static class UIExtensions
    {
        public static Button SetListener(this Button button, Action call, bool removeAll = true)
        {
            // RemoveAllListeners clears only listeners added from code, not those set in the
            // Inspector.
            if (removeAll)
                button.onClick.RemoveAllListeners();
            // Registers a new delegate that wraps call, so passing call to RemoveListener later
            // will not remove it.
            button.onClick.AddListener(call.Invoke);
            return button;
        }
        
        public static EventTrigger AddEventTrigger(this EventTrigger eventTrigger, EventTriggerType eventType, Action callback)
        {
            var entry = new EventTrigger.Entry
            {
                eventID = eventType
            };
            
            entry.callback.AddListener(_ => callback.Invoke()); 
            // Each call appends another entry, so registering the same event type twice runs both
            // callbacks.
            eventTrigger.triggers.Add(entry);
            return eventTrigger;
        }

        public static EventTrigger AddEventTrigger(this EventTrigger eventTrigger, EventTriggerType eventType, Action<EventTriggerType> callback)
        {
            var entry = new EventTrigger.Entry
            {
                eventID = eventType
            };
            
            // Hands the captured event type to callback, so one handler can serve several event
            // types.
            entry.callback.AddListener(_ => callback.Invoke(eventType)); 
            eventTrigger.triggers.Add(entry);
            return eventTrigger;
        }
        
        public static T SimulateClick<T>(this T component) where T : Component
        {
            PointerEventData eventData = null;
            // Only active objects are searched, starting with the component's own GameObject.
            foreach (var clickHandler in component.GetComponentsInChildren<IPointerClickHandler>())
            {
                // Created at the first handler and shared by all, so nothing is allocated when
                // there are no handlers.
                eventData ??= new PointerEventData(EventSystem.current)
                {
                    position = Input.mousePosition
                }; 
                clickHandler.OnPointerClick(eventData);
            }
            return component;
        }
        
        public static IPointerClickHandler SimulateClick(this IPointerClickHandler handler, PointerEventData pointerEventData = null)
        {
            var eventData = pointerEventData ?? new PointerEventData(EventSystem.current)
            {
                position = Input.mousePosition
            };
            handler.OnPointerClick(eventData); 
            return handler;
        }
        
        /// <summary>
        /// Simulates a click event at the position of the RectTransform using Unity's Event System.
        /// It performs a raycast at the position of the RectTransform, and if a clickable object is hit,
        /// it will trigger the click event on that object.
        /// </summary>
        /// <param name="rectTransform">The RectTransform to perform the click simulation at.</param>
        public static RectTransform SimulateClickAtPosition(this RectTransform rectTransform)
        {
            // The RectTransform's world position is used as a screen point; the two coincide on a
            // screen-space overlay canvas.
            var eventData = new PointerEventData(EventSystem.current)
            {
                position = rectTransform.position
            };
                
            var raycastResults = new System.Collections.Generic.List<RaycastResult>();
            EventSystem.current.RaycastAll(eventData, raycastResults);

            // RaycastAll sorts hits front to back, so only the topmost hit with a click handler on
            // itself or a parent gets the click.
            foreach (var result in raycastResults)
            {
                if (result.gameObject.TryGetComponent<IPointerClickHandler>(out var clickHandler) ||
                    result.gameObject.TryGetComponentInParent(out clickHandler))
                {
                    clickHandler.OnPointerClick(eventData);
                    break;
                }
            }
            return rectTransform;
        }

        public static RectTransform RebuildLayout(this RectTransform rectTransform)
        {
            // Recomputes layout immediately rather than later in the frame, so sizes read right
            // after this call are current.
            LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
            return rectTransform;
        }
    }
}
