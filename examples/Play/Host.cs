// The host: what the Unity player does when the game is started. It builds the scenes, runs the frame loop,
// turns the player's typed gestures into engine input and prints what the screen shows.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace Play
{
    public sealed class Host
    {
        public const int FramesPerSecond = 60;
        /// <summary>How long the game runs after each gesture before the screen is printed.</summary>
        public const float GestureSeconds = 0.5f;
        /// <summary>Frames a drag takes to move from its first object onto the second, and to rest there.</summary>
        public const int DragFrames = 20;
        public const int RestFrames = 6;

        public readonly Scenes Scenes = new Scenes();
        public readonly string DataDir;
        private readonly Display display;

        public bool HasQuit { get; private set; }

        /// <summary>Starts the game with _dataDir as Application.persistentDataPath; _seed makes Random repeatable.</summary>
        public Host(string _dataDir, int? _seed = null)
        {
            DataDir = Path.GetFullPath(_dataDir);
            Directory.CreateDirectory(DataDir);
            Engine.Reset();
            Application.persistentDataPath = DataDir;
            if (_seed.HasValue)
            {
                UnityEngine.Random.InitState(_seed.Value);
            }
            display = new Display(Scenes);
            Scenes.Register();
            Engine.LoadFirstScene(Scenes.Boot);
            // Boot's LoadSceneOnStart asks for Main in the first frame; it is built at that frame's end.
            Run(GestureSeconds);
        }

        /// <summary>Runs one command line and returns what it prints (empty for a blank line or a # comment).</summary>
        public string Execute(string _line)
        {
            string line = (_line ?? string.Empty).Trim();
            if (line.Length == 0 || line.StartsWith("#"))
            {
                return string.Empty;
            }
            if (HasQuit)
            {
                return "The game has quit.";
            }
            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            string command = words[0].ToLowerInvariant();
            string rest = line.Substring(words[0].Length).Trim();

            switch (command)
            {
                case "show":
                    return Show();
                case "tap":
                    return words.Length == 2 ? Tap(words[1]) : "Usage: tap NAME";
                case "touch":
                    return words.Length == 2 ? Touch(words[1]) : "Usage: touch NAME";
                case "drag":
                    return words.Length == 3 ? Drag(words[1], words[2]) : "Usage: drag FROM TO";
                case "wait":
                    return Wait(rest);
                case "pause":
                    Engine.Focus(false);
                    return After();
                case "resume":
                    Engine.Focus(true);
                    return After();
                case "answer":
                    return Answer(rest);
                case "quit":
                    Quit();
                    return "The game quit; its data is in " + DataDir;
                default:
                    return "Unknown command '" + words[0] + "' (show, tap NAME, touch NAME, drag FROM TO, wait SECONDS, pause, resume, answer TEXT, quit)";
            }
        }

        /// <summary>What the screen shows now.</summary>
        public string Show()
        {
            return display.Render(this);
        }

        /// <summary>OnApplicationQuit to the game (it saves), PlayerPrefs written.</summary>
        public void Quit()
        {
            if (HasQuit)
            {
                return;
            }
            Engine.Quit();
            HasQuit = true;
        }

        #region Frames

        public void Run(float _seconds)
        {
            Frames((int)Math.Round(_seconds * FramesPerSecond));
        }

        public void Frames(int _count)
        {
            for (int i = 0; i < _count; i++)
            {
                Engine.Frame();
            }
        }

        private string After()
        {
            Run(GestureSeconds);
            return Show();
        }

        #endregion

        #region Gestures

        private string Tap(string _name)
        {
            Button button = FindButton(_name);
            if (button == null)
            {
                return "There is no button '" + _name + "' on this screen.";
            }
            if (!CanTap(button))
            {
                return "'" + _name + "' cannot be tapped now.";
            }
            button.onClick.Invoke();
            return After();
        }

        private string Touch(string _name)
        {
            Vector3? position = WorldPosition(_name);
            if (position == null)
            {
                return "There is no '" + _name + "' to touch.";
            }
            Vector3 screen = Camera.main.WorldToScreenPoint(position.Value);
            Engine.SetPointer(screen, true);
            Engine.Frame();
            Engine.SetPointer(screen, false);
            Engine.Frame();
            return After();
        }

        private string Drag(string _from, string _to)
        {
            Vector3? from = WorldPosition(_from);
            if (from == null)
            {
                return "There is no '" + _from + "' to drag.";
            }
            Vector3? to = WorldPosition(_to);
            if (to == null)
            {
                return "There is no '" + _to + "' to drag onto.";
            }
            Camera cam = Camera.main;
            Vector3 start = cam.WorldToScreenPoint(from.Value), end = cam.WorldToScreenPoint(to.Value);
            Engine.SetPointer(start, true);
            Engine.Frame();
            for (int i = 1; i <= DragFrames; i++)
            {
                Engine.SetPointer(Vector3.Lerp(start, end, (float)i / DragFrames), true);
                Engine.Frame();
            }
            Frames(RestFrames);
            Engine.SetPointer(end, false);
            Engine.Frame();
            return After();
        }

        private string Wait(string _seconds)
        {
            if (!float.TryParse(_seconds, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds) || seconds < 0f)
            {
                return "Usage: wait SECONDS (a number, e.g. wait 2.5)";
            }
            Run(seconds);
            return Show();
        }

        private string Answer(string _text)
        {
            if (NPBinding.UI.OpenDialog == null)
            {
                return "No dialog is open.";
            }
            if (!NPBinding.UI.PressButton(_text))
            {
                return "The dialog has no button '" + _text + "' (" + string.Join(", ", NPBinding.UI.OpenDialog.Buttons) + ").";
            }
            return After();
        }

        #endregion

        #region Names

        /// <summary>The button with this name on the loaded scenes, or null.</summary>
        public Button FindButton(string _name)
        {
            return Scenes.Buttons.TryGetValue(_name, out Button b) && b != null ? b : null;
        }

        /// <summary>As the event system: active, enabled, interactable, and in no closed panel.</summary>
        public bool CanTap(Button _button)
        {
            if (_button == null || !_button.isActiveAndEnabled || !_button.interactable)
            {
                return false;
            }
            foreach (Panel p in Scenes.Panels)
            {
                if (p.Root != null && p.Contains(_button.transform) && !p.IsOpen)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Where a world object stands: SpotN, CarN (the car whose parking spot is N, racing or not), Start, Sell,
        /// GoldTruck. Null when there is none.
        /// </summary>
        public Vector3? WorldPosition(string _name)
        {
            GameObject go = FindWorldObject(_name);
            return go == null ? (Vector3?)null : go.transform.position;
        }

        public GameObject FindWorldObject(string _name)
        {
            if (GameController.Instance == null || ParkingController.Instance == null)
            {
                return null;
            }
            if (_name == "Start")
            {
                return GameController.Instance.StartObject;
            }
            if (_name == "Sell")
            {
                return Scenes.Sell;
            }
            if (_name == "GoldTruck")
            {
                GoldTruck truck = Display.LiveGoldTruck();
                return truck == null ? null : truck.gameObject;
            }
            int index;
            if (_name.StartsWith("Spot") && int.TryParse(_name.Substring(4), out index) && index >= 0 && index < ParkingController.Instance.GetParkingSpots().Count)
            {
                return ParkingController.Instance.GetParkingSpotById(index).gameObject;
            }
            if (_name.StartsWith("Car") && int.TryParse(_name.Substring(3), out index))
            {
                Car car = FindCar(index);
                return car == null ? null : car.gameObject;
            }
            return null;
        }

        /// <summary>The car whose parking spot index is _index (racing or not), or null.</summary>
        public Car FindCar(int _index)
        {
            if (ParkingController.Instance == null || _index < 0 || _index >= ParkingController.Instance.GetParkingSpots().Count)
            {
                return null;
            }
            Car car = ParkingController.Instance.GetParkingSpotById(_index).CurrCar;
            return car != null ? car : null;
        }

        #endregion
    }
}
