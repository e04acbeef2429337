/*
 * Bundles the scene's view side: on init it activates the root objects, binds scene references,
 * loads color and hit-effect assets from Resources, hides the overtip prototypes, enables two
 * canvases and collects the eye cameras. Static helpers build Resources paths for meta-event and
 * final images from id patterns, and they record each requested path in LastLoadedPath. Overtips
 * come in two kinds: one shared overtip is reused, and the other prototypes are cloned per call.
 * After init, Update toggles the cursor, canvases and helmet from function keys. Fades run a Fade
 * component on every eye camera but wait only on the center one.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using App.Data;
using App.Models;
using App.Controllers;
using Localization;
using Unity.Utils;
using Unity.Components.Events;
using Unity.Components.Scene;


namespace App.Views
{
	public class View : ActiveComponent
	{
		public const string META_EVENT_INTRO = "intro";
		/// <summary>
		/// Patterns filled with the event id, and for results also the result id, to form asset
		/// names under MetaEvents/; for example, id "e1" with result "r2" becomes "e1_r2",
		/// "e1_r2_good" or "e1_r2_bad".
		/// </summary>
		private const string META_EVENT_START_IMAGE = "{0}_start";
		private const string META_EVENT_RESULT_IMAGE = "{0}_{1}";
		private const string META_EVENT_RESULT_GOOD_IMAGE = "{0}_{1}_good";
		private const string META_EVENT_RESULT_BAD_IMAGE = "{0}_{1}_bad";
		private const string META_EVENT_VACANT_IMAGE = "{0}_vacant";
		/// <summary>
		/// Overwritten by every final or event image request with the path it asked for, whether or
		/// not an asset was found there.
		/// </summary>
		public static string LastLoadedPath = string.Empty;

        //COLORS
        [HideInInspector] public ColorsViewConfig ColorsConfig;
        [HideInInspector] public ColorSet ColorSet;
        [HideInInspector] public GameObject ShotFxPrototype;
		[HideInInspector] public GameObject RedShotFxPrototype;

        /// <summary>
        /// Renderers switched on by AppearHiddenObjects, which then nulls this array so that the
        /// reveal happens once.
        /// </summary>
        public MeshRenderer[] FirstBlackScreenObjects;

		/// <summary>
		/// Activated at the very start of OnInit, before scene binding runs; null entries are
		/// skipped.
		/// </summary>
		public GameObject[] ViewRoots;
		public GameObject Sound3DPrototype;

		[SceneBind]
		private EnvironmentView _envView;

		//Current screen sources below:
		
		//Hand point in screen
		[SceneBind( "HandControllerAnchor" )]
		private Transform _handControllerAnchor = null;

		//Weapon laser point		
		[SceneBind( "Brush" )]
		private TrailRenderer _brush = null;
		
		//Eyes Cameras
		static private Transform _head = null;
		/// <summary>
		/// Static and never assigned inside this class, so it is null until other code sets it.
		/// </summary>
		public static Transform Head { get { return _head; } set { _head = value; } }
		[SceneBind( "CenterEyeAnchor" )]
		private Camera _cameraMain = null;
		[SceneBind( "LeftEyeAnchor" )]
		private Camera _cameraL = null;
		[SceneBind( "RightEyeAnchor" )]
		private Camera _cameraR = null;

		/// <summary>
		/// Null until OnInit fills it in the order center, left, right; an entry is null if its
		/// binding found nothing.
		/// </summary>
		private Camera[] _cameras = null;
		public Camera[] Cameras { get { return _cameras; } }


		//OVERTIPS
		/// <summary>
		/// Always disabled, to be cloned to create new overtips.
		/// </summary>
		[SceneBind( "Overtip", true )]
		private OvertipView _overtipView = null;
		[SceneBind( "TextOvertip", true )]
		private OvertipView _textOvertip = null;
		[SceneBind( "ImageOvertip", true )]
		private OvertipView _imageOvertip = null;
		[SceneBind( "TrophyOvertip", true )]
		private TrophyOvertipView _trophyOvertip = null;

		[SceneBind( "HelmetGeo" )]
		private MeshRenderer _helmet = null;

		[SceneBind( "CameraUI" )]
		private Canvas _cameraCanvas = null;
		[SceneBind( "HelmetUI" )]
		private Canvas _helmetCanvas = null;
		[SceneBind( "ScreenUI" )]
		private Canvas _screenCanvas = null;
        public Canvas HelmetCanvas { get { return _helmetCanvas; } }

		protected override void OnInit()
		{
			if ( ViewRoots != null )
			{
				foreach ( var go in ViewRoots )
					if ( go != null )
						go.SetActive( true );
			}

			// Must run before any bound field below is used; OnInit calls methods on the overtips
			// and the environment view right after it.
			SceneBindContainer.BindObjects( this );

			Unity.Components.SoundsManager.Sound.Set3DPrototype( Sound3DPrototype );

			// Resources.Load returns null when no asset exists at the path, so the color lookups
			// further down need ColorsConfig to have loaded.
			ColorsConfig = Resources.Load<ColorsViewConfig>("ColorsConfig");
			ColorSet = Resources.Load<ColorSet>("ColorSet");
			ShotFxPrototype = Resources.Load<GameObject>("Fx/FXHit");
			RedShotFxPrototype = Resources.Load<GameObject>("Fx/FXHitRed");

			//Disabling overtip prototypes if exists
			_overtipView.Init();
            _overtipView.Disable();
			// The text, image and trophy prototypes stay disabled, and the Show methods clone
			// them, so each call makes a new instance. The plain overtip is the one instance that
			// ShowSingleOvertip reuses.
			_textOvertip.Init();
			_textOvertip.Disable();
			_imageOvertip.Init();
			_imageOvertip.Disable();
			_trophyOvertip.Init();
			_trophyOvertip.Disable();

			// The screen canvas is not enabled here; it turns on later in AppearHiddenObjects or
			// through F5.
			if ( _cameraCanvas != null )
				_cameraCanvas.enabled = true;
			if ( _helmetCanvas != null )
				_helmetCanvas.enabled = true;

			_cameras = new Camera[] { _cameraMain, _cameraL, _cameraR };

			_envView.Init ();
		}

		#region Meta images

		
		public static Texture2D GetMetaGameFinalImage( string finalId, out string imageId )
		{
			// Finals live under MetaFinals/ and use the final id as given, so imageId is that id
			// unchanged.
			LastLoadedPath = "MetaFinals/" + finalId;

			imageId = finalId;
			return Resources.Load<Texture2D>( LastLoadedPath );
		}

		/// <summary>
		/// Gets the image for vacant player skipped event.
		/// </summary>
		/// <returns>The meta event vacant image.</returns>
		/// <param name="data">Data.</param>
		public static Texture2D GetMetaEventVacantImage(MetaEventData data, out string imageId)
		{
			// For example, id "e1" gives "e1_vacant", which loads from MetaEvents/e1_vacant.
			imageId = string.Format ( META_EVENT_VACANT_IMAGE, data.Id);

			return GetMetaEventImage ( imageId );
		}

		/// <summary>
		/// Gets the image for end-of-event view.
		/// </summary>
		/// <returns>The meta event result image.</returns>
		/// <param name="data">Data.</param>
		/// <param name="resultId">Result identifier.</param>
		/// <param name="good">If set to <c>true</c> good.</param>
		public static Texture2D GetMetaEventResultImage(MetaEventData data, string resultId, bool good)
		{
			// Convenience overload that drops the computed image name.
			string imageId = string.Empty;
			return GetMetaEventResultImage ( data, resultId, good, out imageId );
		}



		/// <summary>
		/// Gets the image for end-of-event view.
		/// </summary>
		/// <returns>The meta event result image.</returns>
		/// <param name="data">Data.</param>
		/// <param name="resultId">Result identifier.</param>
		/// <param name="good">If set to <c>true</c> good.</param>
		public static Texture2D GetMetaEventResultImage(MetaEventData data, string resultId, bool good, out string imageId)
		{
			// When both results are equal (string.Equals also treats two nulls as equal), the name
			// takes a _good or _bad suffix chosen by good. Otherwise good is ignored and the name
			// is just id_result.
			if ( string.Equals( data.Result1, data.Result2 ) )
			{
				var imgName = string.Empty;
				if ( good )
					imgName = META_EVENT_RESULT_GOOD_IMAGE;
				else
					imgName = META_EVENT_RESULT_BAD_IMAGE;

				imageId = string.Format( imgName, data.Id, resultId);
			}
			else
				imageId = string.Format ( META_EVENT_RESULT_IMAGE, data.Id, resultId);

			return GetMetaEventImage ( imageId );
		}

		/// <summary>
		/// Gets the image for begin of event (eap3, 4).
		/// </summary>
		/// <returns>The meta event start image.</returns>
		/// <param name="data">Data.</param>
		public static Texture2D GetMetaEventStartImage( MetaEventData data )
		{
			string imageId = string.Empty;
			return GetMetaEventStartImage ( data,out imageId );
		}

		/// <summary>
		/// Gets the image for begin of event (eap3, 4).
		/// </summary>
		/// <returns>The meta event start image.</returns>
		/// <param name="data">Data.</param>
		public static Texture2D GetMetaEventStartImage( MetaEventData data, out string imageId )
		{
			// For example, id "e1" gives "e1_start".
			imageId = string.Format ( META_EVENT_START_IMAGE, data.Id);

			return GetMetaEventImage ( imageId );
		}

		public static Texture2D GetMetaIntroImage( out string imageId )
		{
			// The intro uses the fixed name "intro", so it loads MetaEvents/intro.
			imageId = META_EVENT_INTRO;

			return GetMetaEventImage ( imageId );
		}
		public static Texture2D GetMetaEventImage( string imageId )
		{
			// Every meta-event image, including vacant, start, result and intro, resolves under
			// this one folder.
			LastLoadedPath = "MetaEvents/" + imageId;
			return Resources.Load<Texture2D>(LastLoadedPath );
		}


		/// <summary>
		/// Gets the end-of-event view image texture for specified model stage.
		/// </summary>
		/// <returns>The meta event result image.</returns>
		/// <param name="stage">Event stage model.</param>
		public static Texture2D GetMetaEventResultImage( Stage stage )
		{
			string imageId = string.Empty;
			return GetMetaEventResultImage ( stage, out imageId );
		}


		/// <summary>
		/// Gets the end-of-event view image texture for specified model stage.
		/// </summary>
		/// <returns>The meta event result image.</returns>
		/// <param name="stage">Event stage model.</param>
		public static Texture2D GetMetaEventResultImage( Stage stage, out string imageId )
		{
			//if player skipped this stage
			var ev = stage.Event;

			// A vacant stage returns early, so ResultDestiny and RacingResult are never read for
			// it.
			if ( ev.isVacant )
				return GetMetaEventVacantImage ( ev.Data, out imageId );

			var destiny = stage.ResultDestiny.Data;
			var racing = stage.RacingResult;

			// The hard-win check supplies the good flag, which changes the name only when the
			// event's two results match.
			return GetMetaEventResultImage( ev.Data, destiny.Id, Logic.IsHardWin(racing), out imageId );
		}

		#endregion

		/// <summary>
		/// Gets the transmitter icon.
		/// </summary>
		/// <returns>The transmitter icon.</returns>
		/// <param name="t">Enum to check.</param>
		public Sprite GetTransmitterIcon( Transmitter t )
		{
			// The asset name is the enum member's name, so renaming a member also means renaming
			// its sprite.
			return Resources.Load<Sprite>( "Transmitters/" + t.ToString() );
		}
		public Sprite GetEmotionIcon( Emotion emo )
		{
			return Resources.Load<Sprite>( "Emotions/" + emo.ToString() );
		}

		#region Overtip routine

		/// <summary>
		/// Shows the transmitter overtip.
		/// </summary>
		/// <returns>The overtip view.</returns>
		/// <param name="target">GameObject to adhere.</param>
		/// <param name="t">Transmitter to presence.</param>
		public OvertipView ShowTransmitterOvertip( GameObject target, Transmitter t, float time )
		{
			// The text comes from localization under the enum name, and the icon from the
			// Transmitters folder.
			return ShowSingleOvertip( target, GetTransmitterText( t ), GetTransmitterIcon( t ), time );
		}

		public OvertipView ShowSingleOvertip( GameObject target, string text, Sprite image = null, float time = 5f )
		{
			// The shared overtip is disabled before it is reused, so at most one single overtip
			// shows; the new one is then enabled and given the time value (5 seconds by default).
			if ( _overtipView.IsEnabled )
				_overtipView.Disable();
			
			_overtipView.Enable( target, text, image );
			_overtipView.Disable( time );

			// Raised on every single-overtip show, including when it replaces one already on
			// screen.
			_viewModel.OvertipShowed.Invoke();

			return _overtipView;
		}

		public TrophyOvertipView ShowTrophyOvertip( GameObject target )
		{
			// The clone is returned to the caller and not tracked here, so the caller decides when
			// it goes away.
			var go = UnityUtils.CloneUIElement( _trophyOvertip.gameObject );
			var ovtip = go.Get<TrophyOvertipView>();
			ovtip.Init();
			ovtip.Enable( target, string.Empty, null );
			return ovtip;
		}

		public OvertipView ShowTextOvertip( GameObject target, string text )
		{
			var go = UnityUtils.CloneUIElement( _textOvertip.gameObject );
			var ovtip = go.Get<OvertipView>();
			ovtip.Init();
			ovtip.Enable( target, text, null );
			return ovtip;
		}
		public OvertipView ShowImageOvertip( GameObject target, Sprite image )
		{			
			var go = UnityUtils.CloneUIElement( _imageOvertip.gameObject );
			var ovtip = go.Get<OvertipView>();
			ovtip.Init();
			ovtip.Enable( target, string.Empty, image );
			return ovtip;
		}


		#endregion

		public static string GetTransmitterText( Transmitter t )
		{
			return TextResources.GetString( t.ToString() );
		}
		public static string GetButtonText( BottomMenuButton btn )
		{
			return TextResources.GetString( "btn_" + btn.ToString() );
		}
		public static string GetEmotionText( Emotion em )
		{
			return TextResources.GetString( "emotion_" + em.ToString() );
		}
		public static string GetUnknownText()
		{
			// Wraps the localized "unknown" text in a grey rich-text color tag.
			return string.Format( "<color=#999>{0}</color>", TextResources.GetString( "unknown" ) );
		}

		void Update()
		{
			// Input is ignored until init has finished, since the canvases and helmet are bound
			// during OnInit.
			if ( !IsInited )
				return;

			if ( Input.GetKeyDown( KeyCode.F4 ) )
				Cursor.visible = !Cursor.visible;

			// Each canvas is flipped on its own. Because the screen canvas starts off while the
			// camera canvas starts on, they can end up in opposite states.
			if ( Input.GetKeyDown( KeyCode.F5 ) )
			{
				if ( _cameraCanvas != null )
					_cameraCanvas.enabled = !_cameraCanvas.enabled;
				if ( _screenCanvas != null )
					_screenCanvas.enabled = !_screenCanvas.enabled;
				if ( _helmetCanvas != null )
				{
					_helmetCanvas.enabled = !_helmetCanvas.enabled;
					Log.Debug("ui switch: {0}", _helmetCanvas.enabled);

					// Listeners receive the helmet canvas's new enabled state.
					_viewModel.AimViewSwitched.Invoke( _helmetCanvas.enabled );
				}
			}

			if ( Input.GetKeyDown( KeyCode.F6 ) )
				if ( _helmet != null )
				{
					_helmet.enabled = !_helmet.enabled;
					Log.Debug("helmet switch: {0}", _helmet.enabled);
				}
		}

        public Color GetTransmitterColor(Transmitter e)
        {
            return ColorsConfig.GetTransmitterColor(e);
        }

        public Color GetUITransmitterColor(Transmitter e)
        {
            // The same color as GetTransmitterColor, converted from gamma to linear space.
            return ColorsConfig.GetTransmitterColor(e).linear;
        }

        public void AppearHiddenObjects()
        {
            // Does nothing once it has run, because the array is nulled afterwards.
            if (FirstBlackScreenObjects != null && FirstBlackScreenObjects.Length > 0)
            {
                foreach (var item in FirstBlackScreenObjects)
                {
                    if (item != null)
                        item.enabled = true;
                    
                }

                FirstBlackScreenObjects = null;
				if ( _screenCanvas != null )
					_screenCanvas.enabled = true;
            }
        }

		#region Fades

		/// <summary>
		/// Set when PlayFadeOut starts and cleared only after PlayFadeIn finishes, so it stays true
		/// for the whole time the screen is faded.
		/// </summary>
		public bool IsFadeInProgress { get { return _isFadeInProgres; } }
		private bool _isFadeInProgres = false;

		public bool IsFaded()
		{
			// Depends only on the center camera's fade, and it is false before any fade has run.
			return _fm != null && _fm.IsFaded();
		}

		public IEnumerator PlayFadeOut( float length )
		{
			_isFadeInProgres = true;

			yield return StartCoroutine( PlayFade( length, false ) );
		}
		public IEnumerator PlayFadeIn( float length )
		{
			yield return StartCoroutine( PlayFade( length, true ) );

			_isFadeInProgres = false;
		}

		/// <summary>
		/// The right and left fades start without being awaited. Only the center camera's fade is
		/// waited on, so with no center camera this returns at once.
		/// </summary>
		private IEnumerator PlayFade( float length, bool fadeIn )
		{
			if ( _cameraR != null )
			{
				_fr = _cameraR.gameObject.GetOrCreate<Fade>();
				StartCoroutine( _fr.PlayFade( length, fadeIn ) );
			}

			if ( _cameraL != null )
			{
				_fl = _cameraL.gameObject.GetOrCreate<Fade>();
				StartCoroutine( _fl.PlayFade( length, fadeIn ) );
			}
			
			if ( _cameraMain != null )
			{
				_fm = _cameraMain.gameObject.GetOrCreate<Fade>();
				StartCoroutine( _fm.PlayFade( length, fadeIn ) );
				yield return StartCoroutine( _fm.WaitForFade() );
			}
		}

		/// <summary>
		/// Components are reused through GetOrCreate on each fade. RemoveFades destroys them but
		/// leaves the fade-in-progress flag as it is.
		/// </summary>
		private Fade _fr = null, _fm = null, _fl = null;
		public void RemoveFades()
		{
			if ( _fr != null )
				Destroy( _fr );
			if ( _fm != null )
				Destroy( _fm );
			if ( _fl != null )
				Destroy( _fl );
		}
		#endregion
	}
}
