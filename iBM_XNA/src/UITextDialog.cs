using System;
using System.Text;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Resources;

namespace iBM_XNA
{
    internal class Half { }

    public class UITextDialog : UIList
    {
        Color _colorText;
        public int _currentLine;
        bool _bIsTutorial;       
        string _text;
        Game1 _game;

        public UITextDialog(Game1 game)
            : base(new Vector2(220, 100), new Vector2(364, 230))
        {
            _game = game;
           
            // Light background at alpha 180.
            _bgColor = new Color(255, 255, 255, 180);
            _bIsTutorial = false;
            _currentLine = 1;
            _text = "";
        }

        public override void Draw(ResourceManager resourceManager)
        {
            if (!_bEnabled)
                return;

            _colorText = new Color(86, 59, 6);

            // The position and size are forced here each frame, overriding the constructor values.
            _rect = new Rect2(332, 20, 384, 256);
            _bgUVs = new Rect2(0, 0, 384, 256);

            if (_bIsTutorial)
                _bgTexture = (int) ETextures.MainMenu;
            else
                _bgTexture = (int) ETextures.UI;

            base.Draw(resourceManager);

            if (_text != null)
            {
                Font _fontUsed = resourceManager._fontMediumNoOutline;

                if (_bIsTutorial)
                {
                    // The tutorial layout uses a fixed 340x300 text box aligned to the top; the
                    // other layout fills the rect minus a 20 px margin and centers vertically.
                    _fontUsed.Render(new Rect2(_rect._origin.X + 20, _rect._origin.Y + 20, 340, 300), _text, Font.Alignment.Left, _colorText, Font.Alignment.Top);
                }
                else
                {
                    _fontUsed.Render(new Rect2(_rect._origin.X + 20, _rect._origin.Y + 20, _rect._size.X - 40, _rect._size.Y - 40), _text, Font.Alignment.Left, _colorText, Font.Alignment.Center);
                }
            }
        }

        public void Enable(bool bEnable, string customMessage)
        {
            _currentLine = 1;
            if (customMessage != null)
            {
                _text = customMessage;
            }
            else
            {
                 ReadLine(_currentLine);
            }
            base.Enable(bEnable);
        }

        private bool ReadLine(int line)
        {
            int currentLevelIndex = _game._gameView._currentLevel.id;
            string lineString = string.Format("{0}_{1}", currentLevelIndex, line);
            _text = Strings.ResourceManager.GetString(lineString);
            if (_text == null)
                return false;
            //replace the return character
            _text = _text.Replace("\\n", "\n");

            return true;
        }

        /// <summary>
        /// Any touch, anywhere, advances to the next line. A custom message therefore closes on its
        /// first touch unless a "{id}_2" resource happens to exist. The touch reaches the base list
        /// only while lines remain.
        /// </summary>
        public override bool TouchesBegan(Vector2 location)
        {
            bool bFinish = true;
            _currentLine++;

            bFinish = !ReadLine(_currentLine);
            if (bFinish)
            {
                AudioDevice.Play(ESounds.MenuClick);
                _currentLine = 1;
                Enable(false);
                
                // Closing restores the game view's buttons and interface.
                _game._gameView.SetButtonsVisibility( true );
                _game._gameView._bHideInterface = false;
                return true;
             }
            return base.TouchesBegan(location);
        }

        private void OnItemSelected(UIList.Item selectedItem)
        {
        }
    }
}
