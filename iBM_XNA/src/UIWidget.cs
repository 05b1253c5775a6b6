/*
 * Base node of a UI tree. Each widget has a rectangle, an owner and an ordered child list, and a
 * single static root is marked by SetRoot. Touch events pass to enabled, input-accepting children
 * in list order and stop at the first child that reports the event handled. Drawing visits
 * children in reverse, so the child at index 0 is drawn last, on top, and is also the first one
 * offered input. The base class draws nothing of its own and claims no touch itself; it only
 * forwards to its children.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace iBM_XNA
{
    public class UIWidget
    {
        /// <summary>
        /// Set by SetRoot, so the last widget to call it becomes the root.
        /// </summary>
        public static UIWidget _root;
        public static UISkin _defaultSkin;
        public Rect2 _rect;                     // the rectangle of this widget
        public UIWidget _owner;                 // who is my parent
        public UISkin _skin;                    // how am I supposed to look like
        public List<UIWidget> _widgetChildrenList;
        /// <summary>
        /// Kept by AddWidget and RemoveWidget next to the list. Draw and input walk the list's
        /// Count instead.
        /// </summary>
        public int _numChildren;                 // how many children am I own
        public bool _bEnabled;                  // are we enabled ?
        public bool _bHidden;                   // are we hidden ?
        public bool _bIsSelectable;
        public bool _bDisableInput;             // do not take any input
        public bool _bAcceptInput;
        public bool _bRoot;                     // is it a root
        public bool _bShowChildren;             // should we draw children ?
        public UIWidget() {
            _rect = new Rect2(0.0f, 0.0f, 32.0f, 32.0f);
            _widgetChildrenList = new List<UIWidget>();
            _numChildren = 0;
            // Widgets start disabled, so they neither draw nor take touches until Enable(true) or
            // SetRoot.
            _bEnabled = false;
            _bHidden = false;
            _bDisableInput = false;
            _bAcceptInput = false;
            _bIsSelectable = true;
            _bRoot = false;
            _bShowChildren = true;
        }
        public void SetRoot() {
            _bEnabled = true;
            _bAcceptInput = true;
            _bRoot = true;
            _root = this;
        }
        static UIWidget GetRoot() {
            return _root;
        }
        public virtual bool TouchesBegan(Vector2 location) {
            // A disabled or input-blocked widget shuts its whole subtree out of the event.
            // Children are tried in list order, and the first true return ends the walk.
            if(!_bEnabled ||  _bDisableInput) {
                return false;   // not taking any events anyway
            }
            foreach(UIWidget uiWidget in _widgetChildrenList) {
                if (uiWidget._bEnabled && uiWidget._bAcceptInput)
                {
                    if (uiWidget.TouchesBegan(location))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        public virtual bool TouchesMoved(Vector2 location) {
            // Same gating and first-true order as TouchesBegan.
            if(!_bEnabled || _bDisableInput) {
                return false;   // not taking any events anyway
            }
            foreach(UIWidget uiWidget in _widgetChildrenList) {
                if (uiWidget._bEnabled && uiWidget._bAcceptInput)
                {
                    if (uiWidget.TouchesMoved(location))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        public virtual bool TouchesEnded(Vector2 location) {
            // Same gating and first-true order as TouchesBegan.
            if(!_bEnabled || _bDisableInput) {
                return false;   // not taking any events anyway
            }
            foreach(UIWidget uiWidget in _widgetChildrenList) {
                if (uiWidget._bEnabled && uiWidget._bAcceptInput)
                {
                    if (uiWidget.TouchesEnded(location))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        public virtual void Draw(ResourceManager resourceManager) {
            if (!_bEnabled || _bHidden)
            {
                return;
            }
            // if we don't display our children bail out
            if (!_bShowChildren)
            {
                return;
            }
            for(int i=_widgetChildrenList.Count-1; i>=0; i--) {
                UIWidget pWidget = _widgetChildrenList[i];
                if (pWidget._bEnabled && !pWidget._bHidden)
                {
                    pWidget.Draw(resourceManager);
                }
            }
        }
        public bool IsInside(Vector2 location)
        {
            Rect2 rect = _rect; 
            // The strict comparisons leave the border out. For rect (0,0,32,32), the points (0,10)
            // and (32,10) are outside, while (31.5,10) is inside.
            if (location.X > rect._origin.X && location.Y > rect._origin.Y && location.X < rect._origin.X + rect._size.X && location.Y < rect._origin.Y + rect._size.Y)
            {
                return true;
            }
            return false;
        }
        public bool IsInsideAnyChild(Vector2 location)
        {
            // nothing inside top widget !
            if (!_bRoot && IsInside(location))
                return true;

            foreach(UIWidget child in _widgetChildrenList) {
                        // inside ??!!
                        if (child._bEnabled && child.IsInsideAnyChild(location))
                        {
                            return true;
                        }
            }
            return false;
        }
        bool IsReceivingTouchEvent() {
            return false;
        }
        public virtual void AddWidget(UIWidget child) {
            // Setting _owner does not take the child out of an earlier owner's list. Adding the
            // same child twice gives two entries.
            child._owner = this;
            ++_numChildren;
            _widgetChildrenList.Add(child);
        }
        public virtual void RemoveWidget(UIWidget child) {
            // List.Remove drops only the first matching entry and leaves the child's _owner as it
            // is. _numChildren goes down by one on every call, whatever Remove finds.
            --_numChildren;
            _widgetChildrenList.Remove(child);
        }
        public virtual void Enable(bool bEnable) {
            _bEnabled = bEnable;
        }
        public Rectangle GetRectangle() {
            return _rect.GetRectangle();
        }
        public void SetSkin(UISkin skin) {
            _skin = skin;
        }
        public static void SetDefaultSkin(UISkin skin) {
            _defaultSkin = skin;
        }
    }
}
