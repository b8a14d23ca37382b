/*
 * Saves game state to a text file under Application.persistentDataPath. Save asks GameData to
 * collect all data, serializes it with JsonUtility and encrypts it; Load reverses these steps and
 * asks GameData to apply the result. When a VoodooTest instance exists, nothing is read or written
 * and loading is reported done at once. A PlayerPrefs key records whether the game has launched
 * before; until the first Save, file text is parsed without decryption.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.IO;

public class DataController : MonoBehaviour {
	public static DataController Instance;

	[Header("DEBUGGING ONLY")]
	public bool debug;

	private GameData data;

	[SerializeField]
	private string filePath = "/";
	public string filenameSuffix = string.Empty;
	/// <summary>
	/// Used only by the debug copy in Awake. Saving and loading use GetSavePath, which adds
	/// filenameSuffix.
	/// </summary>
	private string saveFilePath = "/data.txt";

	[NonSerialized]
	public List<int> racerIDs = new List<int>();

	private bool doneLoading = false;
	public bool DoneLoading
	{
		get
		{
			return doneLoading;
		}
	}

	void Awake()
	{
		if (Instance == null)
		{
			Instance = this;
		}

		if (Debug.isDebugBuild && debug)
		{
			string s = File.ReadAllText(Application.dataPath + saveFilePath);
			File.WriteAllText(Application.persistentDataPath + "/data.txt", s);
		}

        if (VoodooTest.Instance)
        {
            doneLoading = true;
            return;
        }

		data = new GameData();
		Load();
	}

	private string GetSavePath()
	{
		Debug.Log("GetSavePath: /data" + filenameSuffix + ".txt");
		// Example: the suffix "_2" gives "/data_2.txt".
		return "/data" + filenameSuffix + ".txt";
	}

	public void Save()
	{
        if (VoodooTest.Instance)
            return;

		data.SetAllData ();

		string s = JsonUtility.ToJson(data, true);
		s = Encypt(s);

		File.WriteAllText (Application.persistentDataPath + GetSavePath(), s);
	}

	public void Load()
	{
        if (VoodooTest.Instance)
            return;

        if (File.Exists (Application.persistentDataPath + GetSavePath())) {
			string s = File.ReadAllText(Application.persistentDataPath + GetSavePath());
			s = Decrypt(s);

			data = JsonUtility.FromJson<GameData>(s);
			data.LoadAllData ();
		}

		// Set even when no file exists, so a fresh install reports loading as done and keeps the
		// new GameData.
		doneLoading = true;
	}

	private static string FirstLaunchKey = "FirstLaunchDataControllerKey";
	private string Encypt(string data)
	{
		data = EncryptionHelper.Encrypt(data);
		firstLauch = false;


		return data;
	}

	private bool firstLauch = false;
	private string Decrypt(string data)
	{                
        // firstLauch is set only when the key is missing and stays true until Encypt clears it, so
        // reads before the first Save skip decryption.
        if (!PlayerPrefs.HasKey(FirstLaunchKey))
        {
            firstLauch = true;
        }			        
        PlayerPrefs.SetInt (FirstLaunchKey, 0);

		if (!firstLauch)
		{
			data = EncryptionHelper.Decrypt(data);
		}

		return data;
	}

  	public void LoadOnlyTime()
    {
        if (VoodooTest.Instance)
            return;

        // The key is written here as well, so on a first launch the flag is set before Decrypt
        // checks again.
        if (!PlayerPrefs.HasKey(FirstLaunchKey))
        {
            firstLauch = true;
        }
        PlayerPrefs.SetInt(FirstLaunchKey, 0);

        if (File.Exists(Application.persistentDataPath + GetSavePath())) {
			string s = File.ReadAllText(Application.persistentDataPath + GetSavePath());
			s = Decrypt(s);

			data = JsonUtility.FromJson<GameData>(s);
			data.LoadOnlyTime ();
		}
	}
}
