using System.Collections.Generic;

using System.Windows;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework.GamerServices;
using System.Text;

using Microsoft.Xna.Framework;
using Box2D.XNA;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Content;
#if WINDOWS_PHONE
using Microsoft.Devices.Sensors;
using Microsoft.Xna.Framework.Media;
#endif
namespace iBM_XNA
{
	public class UIAchievements : UICoverFlow {
		private Game1 _game;

		public AchievementListItem _header;
		public List<AchievementListItem> _achievements;

		public UIAchievements(Game1 game) : base(game) 
		{
			_game = game;
			_achievements = new List<AchievementListItem>();

			_space = 0;
			_curveSize = new InterpCurveVector2(5);

			_curveSize.AppendPoint(0,new Vector2(AchievementListItem.kItemWidth,AchievementListItem.kItemHeight));
			_curveSize.AppendPoint(1,new Vector2(AchievementListItem.kItemWidth,AchievementListItem.kItemHeight));

			_curvePos = new InterpCurveFloat(5);

			_curvePos.AppendPoint(0,100);
			_curvePos.AppendPoint(1,100);
		}

		public void BeginAddingAchievements()
		{
			if (_items != null)
			{
				foreach (UICoverFlowItem item in _items)
				{
					AchievementListItem achItem = (AchievementListItem)item;
					RemoveWidget(achItem);
				}
			}
			

			_achievements.Clear();
			_header = new AchievementListItem(_game);
			_achievements.Add(_header);
			_header._bHeader = true;
			_header.nameText = "Gamertag";
			_header.scoreText = "0 of 200 G";
			_header._index = 0;
			_header._bEnabled = true;

			AddWidget(_header);
			
		}
		public void AddAchievement(Achievement a)
		{
			AchievementListItem item = new AchievementListItem(_game,a);
			_achievements.Add(item);
			item._index = _achievements.Count - 1;

			item._bEnabled = true;
			
			if (a.IsEarned)
			{
				item.nameText = a.Name;
				item.descriptionText = a.Description;
			}
			else
			{
				item.nameText = a.Name;
				item.descriptionText = a.HowToEarn;
			}
			item.earnedText = a.IsEarned ? "Acquired" : "Locked";
			item.scoreText = a.GamerScore + "G";
			AddWidget(item);
		}
		public void AddAchievementTest()
		{
			AchievementListItem item = new AchievementListItem(_game);
			_achievements.Add(item);

			item.nameText = "Achievement";
			item.descriptionText = "Achievement Description";
			item.earnedText = "Acquired";
			item.scoreText = "10G";
			item._index = _achievements.Count-1;

			item._bEnabled = true;
			AddWidget(item);
		}

		public void AllAchievementsAdded()
		{
			_items = new AchievementListItem[_achievements.Count];
			int i = 0;
			foreach(AchievementListItem item in _achievements)
			{
				_items[i] = item;
				i++;
			}
		}

		 public override void Draw (ResourceManager resourceManager) 
			{
			lock(_game.achievementsLockObject)
			{
				base.Draw(resourceManager);
			}

			Font font = resourceManager._fontMediumNoOutline;
			string desc = "";
			switch (_game.gameState)
			{
				case Game1.GameState.Error:
					desc = " - Error communicating with LIVE";
					break;
				case Game1.GameState.WaitingForSignIn:
					desc= " - Waiting for Login...";
					break;
				case Game1.GameState.WaitingForAchievements:
					desc = " - Waiting for Achievements...";
					break;
				default:
					break;
			}
				Rect2 r = new Rect2(0,-1, _game.width, 64);

				resourceManager._game._renderUtils.DrawSolidOrientedRect(r, Vector2.Zero, 0, Vector2.One, new Color(26,64,85), false, Color.Wheat);
				resourceManager._fontLarge.Render(r, Strings.ResourceManager.GetString("Achievements") + desc, Font.Alignment.Center, Color.White, Font.Alignment.Center);
		 }
	}
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
	[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
	internal class Strings {
		
		private static global::System.Resources.ResourceManager resourceMan;
		
		private static global::System.Globalization.CultureInfo resourceCulture;
		
		[global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		internal Strings() {
		}
		
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Resources.ResourceManager ResourceManager {
			get {
				if (object.ReferenceEquals(resourceMan, null)) {
					global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("iBM_XNA.Strings", typeof(Strings).Assembly);
					resourceMan = temp;
				}
				return resourceMan;
			}
		}
		
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Globalization.CultureInfo Culture {
			get {
				return resourceCulture;
			}
			set {
				resourceCulture = value;
			}
		}
		
		internal static string Failed {
			get {
				return ResourceManager.GetString("Failed", resourceCulture);
			}
		}
		
		internal static string LevelCleared {
			get {
				return ResourceManager.GetString("LevelCleared", resourceCulture);
			}
		}
		
		internal static string NeedXLevelToUnlock {
			get {
				return ResourceManager.GetString("NeedXLevelToUnlock", resourceCulture);
			}
		}
		
		internal static string Next {
			get {
				return ResourceManager.GetString("Next", resourceCulture);
			}
		}
		
		internal static string Quit {
			get {
				return ResourceManager.GetString("Quit", resourceCulture);
			}
		}
		
		internal static string Rate {
			get {
				return ResourceManager.GetString("Rate", resourceCulture);
			}
		}
		
		internal static string Replay {
			get {
				return ResourceManager.GetString("Replay", resourceCulture);
			}
		}
		
		internal static string Score {
			get {
				return ResourceManager.GetString("Score", resourceCulture);
			}
		}
		
		internal static string Time {
			get {
				return ResourceManager.GetString("Time", resourceCulture);
			}
		}
	}
}
