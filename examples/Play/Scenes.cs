// The scenes, built in code as Unity's scene files would hold them: Boot (kept objects) and the areas.
using System;
using System.Collections.Generic;
using System.Reflection;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Play
{
    /// <summary>A popup or any other part of the screen that can be closed: its buttons can be tapped only while it is open.</summary>
    public sealed class Panel
    {
        public string Name;
        /// <summary>
        /// Root is the top of the subtree the panel covers; IsOpen and Contains both read it.
        /// </summary>
        public GameObject Root;
        public DOTweenAnimation Anim;
        /// <summary>Listed by show when open (popups); gates only (recall canvases, sub-menus) are not.</summary>
        public bool Listed = true;
        /// <summary>
        /// AddPanel does not set Describe, so it stays null unless it is assigned on the returned
        /// Panel.
        /// </summary>
        public Func<List<string>> Describe;

        /// <summary>Open = active and its panel animation last played forward.</summary>
        public bool IsOpen
        {
            // A null Root or Anim yields false instead of throwing, and an active panel whose
            // animation last played backward counts as closed.
            get { return Root != null && Root.activeInHierarchy && Anim != null && Anim.LastPlayedForward; }
        }

        /// <summary>
        /// Walks from _t up through its parents and returns true on meeting Root's transform, so
        /// Root itself counts and a null _t gives false; Root must be set, as it is read here
        /// without a null check.
        /// </summary>
        public bool Contains(Transform _t)
        {
            for (; _t != null; _t = _t.parent)
            {
                if (_t == Root.transform)
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Registers the scene builders and keeps what the host needs to find on screen: buttons by name, the panels
    /// and the objects that show state.
    /// </summary>
    public sealed partial class Scenes
    {
        public const string Boot = "Boot";
        public const string Main = "Main";

        /// <summary>
        /// Filled by Btn under each button's name; a later button with the same name replaces the
        /// earlier entry.
        /// </summary>
        public readonly Dictionary<string, Button> Buttons = new Dictionary<string, Button>();
        public readonly List<Panel> Panels = new List<Panel>();
        /// <summary>Images whose sprite is what a popup shows (a car, a postcard, a check mark).</summary>
        public readonly HashSet<Image> ContentImages = new HashSet<Image>();

        // Boot (kept across scenes)
        public LevelManager LevelManager;
        public Image LoadingScreen;
        public TextMeshProUGUI LoadingText;

        // The area scene last built
        public string Area;
        public Image Background;
        public TextMeshProUGUI Currency;
        public TextMeshProUGUI PerSecond;
        public TextMeshProUGUI LevelText;
        public Slider LevelBar;
        public TextMeshProUGUI CarPrice;
        public TextMeshProUGUI TrackLimit;
        public GameObject Sell;
        public GameObject SignObject;
        public TextMeshProUGUI SignText;
        public GameObject FullTrack;
        public GameObject HyperTime;
        public TextMeshProUGUI HyperTimeText;
        public InformationPopupController Notification;
        public DOTweenAnimation NotificationAnim;
        public TextMeshProUGUI NotificationText;
        public GameObject ShopBadge;
        public GameObject[] ShopRows;
        public DoubleSpinnerController Spinner;

        /// <summary>
        /// Only binds names to builders and builds nothing itself; Main gets an empty suffix and
        /// false, the second area its own suffix and true.
        /// </summary>
        public void Register()
        {
            Engine.RegisterScene(Boot, BuildBoot);
            Engine.RegisterScene(Main, () => BuildArea(Main, string.Empty, false));
            Engine.RegisterScene(Placeholders.SecondArea, () => BuildArea(Placeholders.SecondArea, Placeholders.SecondAreaSuffix, true));
        }

        #region Boot

        /// <summary>LevelManager with its area buttons and loading screen (kept across scenes), and the loader of Main.</summary>
        private void BuildBoot()
        {
            // Emptied first so that building Boot again keeps no buttons, panels or images
            // registered by an earlier build.
            Buttons.Clear();
            Panels.Clear();
            ContentImages.Clear();

            GameObject root = Obj("LevelManager", null);
            LevelManager = root.AddComponent<LevelManager>();
            root.AddComponent<DontDestroyOnLoad>();

            GameObject areas = Obj("AreaButtons", root.transform, 0f, 5.3f);
            List<LevelSetting> settings = new List<LevelSetting>();
            string[] scenes = { Main, Placeholders.SecondArea };
            string[] texts = { "Welcome back to the city", "Welcome to the desert" };
            Color[] colors = { new Color(0.2f, 0.5f, 0.9f), new Color(0.9f, 0.7f, 0.3f) };
            for (int i = 0; i < scenes.Length; i++)
            {
                // A fresh copy for each pass, because the lambda below captures a variable:
                // capturing the loop's own i would leave both buttons calling with 2, the value i
                // has once the loop ends.
                int area = i;
                // The buttons are named Area0 and Area1 and sit at x -0.6 and 0.6 under
                // AreaButtons, which is itself 5.3 up; Btn asks for the sprites Area0Button and
                // Area1Button.
                Button button = Btn("Area" + i, areas.transform, () => LevelManager.LevelButtonPressed(area), -0.6f + 1.2f * i, 0f);
                Anim(button.gameObject, "AreaButton");
                GameObject badge = Obj("Area" + i + "Badge", button.transform, 0.3f, 0.3f);
                badge.AddComponent<Image>().sprite = Placeholders.Sprite("NotificationIcon");
                badge.AddComponent<NotificationIconAnimation>();
                // Index 0 (Main) starts unlocked with an empty analyticsName; index 1 starts
                // locked and uses its scene name. Each icon is requested as the scene name plus
                // Icon.
                settings.Add(new LevelSetting
                {
                    sceneName = scenes[i],
                    unlocked = i == 0,
                    button = button,
                    loadingScreenColor = colors[i],
                    loadingScreenIcon = Placeholders.Sprite(scenes[i] + "Icon"),
                    NotificationIcon = badge,
                    loadingScreenText = texts[i],
                    analyticsName = i == 0 ? string.Empty : scenes[i],
                    hasBeenClicked = false
                });
            }
            LevelManager.levelSettings = settings;

            GameObject loading = Obj("LoadingScreen", root.transform);
            LevelManager.loadingScreenGroup = loading.AddComponent<CanvasGroup>();
            // One Image serves as both the host's LoadingScreen and the manager's background, so
            // both fields point at the same component.
            LoadingScreen = LevelManager.LoadingScreenBackground = loading.AddComponent<Image>();
            LevelManager.LoadingScreenIcon = Obj("LoadingIcon", loading.transform).AddComponent<Image>();
            LoadingText = LevelManager.loadingText = Text("LoadingText", loading.transform, string.Empty);

            // A separate top-level object, not a child of LevelManager, whose LoadSceneOnStart is
            // set to load Main.
            Obj("SceneLoader", null).AddComponent<LoadSceneOnStart>().SceneToLoad = Main;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// SetParent with worldPositionStays false keeps local values, so _x and _y are then
        /// relative to the parent, and with no parent they are world coordinates; z is set to 0 in
        /// every case.
        /// </summary>
        private static GameObject Obj(string _name, Transform _parent, float _x = 0f, float _y = 0f)
        {
            GameObject go = new GameObject(_name);
            if (_parent != null)
            {
                go.transform.SetParent(_parent, false);
            }
            go.transform.localPosition = new Vector3(_x, _y, 0f);
            return go;
        }

        private static TextMeshProUGUI Text(string _name, Transform _parent, string _text, float _x = 0f, float _y = 0f)
        {
            TextMeshProUGUI t = Obj(_name, _parent, _x, _y).AddComponent<TextMeshProUGUI>();
            t.text = _text;
            return t;
        }

        /// <summary>A UI button (Image + Button) that show lists under its name; _onClick is its inspector listener.</summary>
        private Button Btn(string _name, Transform _parent, UnityAction _onClick, float _x = 0f, float _y = 0f)
        {
            GameObject go = Obj(_name, _parent, _x, _y);
            // The sprite is requested as the button's name plus Button, so a button named Area0
            // asks for Area0Button.
            go.AddComponent<Image>().sprite = Placeholders.Sprite(_name + "Button");
            Button b = go.AddComponent<Button>();
            // A null _onClick leaves a button with no listener that is still registered under its
            // name.
            if (_onClick != null)
            {
                b.onClick.AddListener(_onClick);
            }
            // The indexer, not Add, so a duplicate name replaces the older button instead of
            // throwing.
            Buttons[_name] = b;
            return b;
        }

        /// <summary>
        /// Like Text, but the Image also goes into ContentImages; the sprite defaults to null.
        /// </summary>
        private Image ContentImage(string _name, Transform _parent, Sprite _sprite = null)
        {
            Image image = Obj(_name, _parent).AddComponent<Image>();
            image.sprite = _sprite;
            ContentImages.Add(image);
            return image;
        }

        /// <summary>
        /// Several animations can sit on one object, and the id set here is what tells them apart.
        /// </summary>
        private static DOTweenAnimation Anim(GameObject _go, string _id)
        {
            DOTweenAnimation a = _go.AddComponent<DOTweenAnimation>();
            a.id = _id;
            return a;
        }

        private static ParticleSystem Particles(string _name, Transform _parent)
        {
            return Obj(_name, _parent).AddComponent<ParticleSystem>();
        }

        private static BoxCollider2D Collider(GameObject _go, float _w, float _h)
        {
            BoxCollider2D c = _go.AddComponent<BoxCollider2D>();
            c.size = new Vector2(_w, _h);
            return c;
        }

        /// <summary>
        /// Adds the panel to Panels and also returns it, so a caller can go on to fill in Describe.
        /// </summary>
        private Panel AddPanel(string _name, GameObject _root, DOTweenAnimation _anim, bool _listed = true)
        {
            Panel p = new Panel { Name = _name, Root = _root, Anim = _anim, Listed = _listed };
            Panels.Add(p);
            return p;
        }

        /// <summary>Sets an inspector field, private ones too, as Unity's deserializer does.</summary>
        private static void Set(object _target, string _field, object _value)
        {
            // Starts at the runtime type and climbs through each base type, because reflection on
            // a derived type does not return a base class's private fields; DeclaredOnly with
            // NonPublic finds them one level at a time, and the most derived match wins.
            for (Type t = _target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(_field, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (f != null)
                {
                    f.SetValue(_target, _value);
                    return;
                }
            }
            // Reached only when no type in the chain declares a field with that name.
            throw new MissingFieldException(_target.GetType().Name, _field);
        }

        #endregion
    }
}
