/*
 * A touch button keeps its own pressed state. TouchesBegan selects it when the touch starts
 * inside. TouchesMoved drops the selection if the touch slides out, but still claims the event.
 * TouchesEnded fires OnItemSelected only if the button is still selected, flipping the toggle
 * first for toggleable buttons. Draw shows the selected UVs while the button is pressed or
 * toggled.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace iBM_XNA
{
    public class UIButton : UIWidget
    {
        public OnUIButtonSelectCallback _onSelectCallback;
        public object _userData;
        public int _index;

        public Rectangle _uvs;
        public Rectangle _selectedUvs;
        public int _texture;

        public bool _bIsToggleable;
        public bool _bIsToggled;
        public bool _bIsSelected;

        public UIButton()
            : base()
        {
            _bEnabled = true;
            _bAcceptInput = true;
            _userData = null;
            // The default callback is an empty method, so a freshly built button has a non-null
            // callback and firing it does nothing until one is assigned.
            _onSelectCallback = new OnUIButtonSelectCallback(OnUIButtonSelectCallbackWrapper);
            _bIsToggleable = false;
            _bIsToggled = false;
            _bIsSelected = false;
        }

        public UIButton(Vector2 pos, Vector2 size)
            : base()
        {
            _bEnabled = true;
            _bAcceptInput = true;
            _rect._origin = pos;
            _rect._size = size;
            _userData = null;
            _onSelectCallback = new OnUIButtonSelectCallback(OnUIButtonSelectCallbackWrapper);
            _bIsToggleable = false;
            _bIsToggled = false;
            _bIsSelected = false;
        }

        public override bool TouchesBegan(Vector2 location)
        {
            // Disabled or input-blocked buttons ignore the touch and do not change selection.
            if (!_bEnabled || _bDisableInput)
                return false;

            if (!IsInside(location))
            {
                _bIsSelected = false;
                return false;
            }

            _bIsSelected = true;
            return true;
        }

        public override bool TouchesMoved(Vector2 location)
        {
            if (!_bEnabled || _bDisableInput)
                return false;

            // A touch that did not begin on this button is ignored for the rest of its gesture.
            if (!_bIsSelected)
                return false;

            if (!IsInside(location))
            {
                _bIsSelected = false;
            }

            // Returns true even after the touch slid out, so a press that started here keeps being
            // handled here until it ends.
            return true;
        }

        public override bool TouchesEnded(Vector2 location)
        {
            if (!_bEnabled || _bDisableInput)
                return false;

            if (!_bIsSelected)
                return false;

            // The toggle flips before the callback runs, so the callback sees the new state.
            if (_bIsToggleable)
                _bIsToggled = !_bIsToggled;

            OnItemSelected();
            // Selection is cleared only after the callback, so a release off the button never
            // reaches here because TouchesMoved already deselected it.
            _bIsSelected = false;
            return true;
        }

        private void OnUIButtonSelectCallbackWrapper(int index, object userData)
        {
        }

        public virtual void OnItemSelected()
        {
            _onSelectCallback(_index, _userData);
        }

        public override void Draw(ResourceManager resourceManager)
        {
            //render
            resourceManager._game._renderUtils.DrawTextureRect(_rect, (ETextures)_texture, (_bIsSelected || _bIsToggled) ? _selectedUvs : _uvs, Color.White);
        }
    }
}
