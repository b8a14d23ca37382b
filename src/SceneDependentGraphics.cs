/*
 * Reskins the scene at load when active is set. Awake swaps the currency-layout image, material
 * textures, UI sprites and prefab sprites, then tints parking spots if recolorParkingSpots is on.
 * The three serializable classes are inspector pairs of a target and the graphic to give it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class MaterialChange
{
    public Material material;
    public Texture texture;
}

[System.Serializable]
public class UIChange
{
    public Image image;
    public Sprite sprite;
}

[System.Serializable]
public class PrefabChange
{
    public GameObject prefab;
    public Sprite sprite;
}

public class SceneDependentGraphics : MonoBehaviour
{
    /// <summary>
    /// This is checked once in Awake; changing it later has no effect.
    /// </summary>
    public bool active;

    public List<MaterialChange> MaterialChanges;
    public List<UIChange> UIChanges;
    public List<PrefabChange> PrefabChanges;
    public Sprite currencyLayoutSprite;


    public bool recolorParkingSpots;
    public Color parkingSpotColor;

    private void Awake()
    {
        if (!active)
        {
            return;
        }

        UpdateCurrencyLayouts();
        UpdateMaterials();
        UpdateUI();
        UpdatePrefabs();

        if (recolorParkingSpots)
        {
            UpdateParkingSpots();
        }
    }

    private void UpdateParkingSpots()
    {
        // FindObjectsOfTypeAll also returns inactive objects and those in other loaded scenes,
        // hence the scene-name filter.
        Object[] objects = Resources.FindObjectsOfTypeAll(typeof(ParkingSpot));

        Debug.Log("Updating parking spots:" + objects.Length);

        foreach (ParkingSpot spot in objects)
        {
            if (spot.gameObject.scene.name == this.gameObject.scene.name)
            {
                // Each spot must carry a SpriteRenderer on the same object.
                spot.gameObject.GetComponent<SpriteRenderer>().color = parkingSpotColor;
            }
        }
    }

    private void UpdateMaterials()
    {
        foreach(MaterialChange change in MaterialChanges)
        {
            // The texture change applies to every renderer sharing this material.
            change.material.mainTexture = change.texture;
        }
    }

    private void UpdateUI()
    {
        foreach (UIChange change in UIChanges)
        {
            change.image.sprite = change.sprite;
        }
    }

    private void UpdatePrefabs()
    {
        foreach (PrefabChange change in PrefabChanges)
        {
            // Only the first Image that GetComponentInChildren returns is changed.
            Image image = change.prefab.GetComponentInChildren<Image>();
            if(image != null)
            {
                image.sprite = change.sprite;
                Debug.Log("Sprite set for prefab:" + change.prefab.name + " to sprite:" + change.sprite.name);
            }
            else
            {
                Debug.LogWarning("Warning, image could not be found on prefab: " + change.prefab.name);
            }
        }
    }

    private void UpdateCurrencyLayouts()
    {
        // Without a sprite, the tagged layouts are left as they are.
        if(currencyLayoutSprite == null)
        {
            return;
        }

        // FindGameObjectsWithTag sees only active objects, so layouts that are inactive during
        // Awake keep their old sprite.
        GameObject[] currencyLayouts = GameObject.FindGameObjectsWithTag("CurrencyLayout");

        foreach (GameObject obj in currencyLayouts)
        {
            Image image = obj.GetComponentInChildren<Image>();
            if(image != null)
            {
                image.sprite = currencyLayoutSprite;
            }
        }
    }
}
