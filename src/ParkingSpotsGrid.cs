/*
 * Fits a grid of parking-spot rows to how many spots are shown. CheckVerticalTileCount sets the
 * grid height from the number of active rows. CheckHorizontalTileCount pops the first three spots
 * of each row back in with a bounce and makes the row's HorizontalLayoutGroup recompute widths.
 * Every row must have at least three children.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ParkingSpotsGrid : MonoBehaviour
{
    public static ParkingSpotsGrid Instance;

    private RectTransform rectTransform;
    public GameObject[] parkingSpotRows;

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();

        if (Instance == null)
        {
            Instance = this;
        }
    }

    private void Update()
    {
    }

    public void CheckVerticalTileCount()
    {
        float activeRows = 0;

        for (int i = 0; i < parkingSpotRows.Length; i++)
        {
            if (parkingSpotRows[i].activeSelf)
            {
                activeRows++;
            }
        }
        // This is float division: 5 active rows give 5 − 0.5 = 4.5 units of height, while the
        // width stays fixed at 3.5.
        activeRows -= (activeRows/10);

        rectTransform.sizeDelta = new Vector2(3.5f, activeRows);
    }

    public void CheckHorizontalTileCount()
    {
        for (int i = 0; i < parkingSpotRows.Length; i++)
        {
            // This is true only for a row of exactly three children that are all active. Such rows
            // scale to 0.75, rows with one or two active spots scale to full size, and rows with
            // none are left alone.
            if (parkingSpotRows[i].transform.childCount == GetActiveChildCountRow(i))
            {
                for (int k = 0; k < 3; k++)
                {
                    // Starting from zero makes the tween grow each spot in from nothing.
                    parkingSpotRows[i].transform.GetChild(k).GetComponent<RectTransform>().localScale = Vector3.zero;
                    parkingSpotRows[i].transform.GetChild(k).GetComponent<RectTransform>().DOScale(0.75f, 0.25f).SetEase(Ease.OutBounce).SetAutoKill(true);
                }

                // Changing the property marks the layout dirty, so the off-then-on toggle forces
                // child widths to be recomputed.
                parkingSpotRows[i].GetComponent<HorizontalLayoutGroup>().childControlWidth = false;
                parkingSpotRows[i].GetComponent<HorizontalLayoutGroup>().childControlWidth = true;
            }
            else if (GetActiveChildCountRow(i) >= 1)
            {
                for (int k = 0; k < 3; k++)
                {
                    parkingSpotRows[i].transform.GetChild(k).GetComponent<RectTransform>().localScale = Vector3.zero;
                    parkingSpotRows[i].transform.GetChild(k).GetComponent<RectTransform>().DOScale(1f, 0.25f).SetEase(Ease.OutBounce).SetAutoKill(true);
                }

                parkingSpotRows[i].GetComponent<HorizontalLayoutGroup>().childControlWidth = false;
                parkingSpotRows[i].GetComponent<HorizontalLayoutGroup>().childControlWidth = true;
            }
        }
    }

    private int GetActiveChildCountRow(int _index)
    {
        int activeChildCount = 0;

        for (int k = 0; k < 3; k++)
        {
            if (parkingSpotRows[_index].transform.GetChild(k).gameObject.activeSelf)
            {
                activeChildCount++;
            }
        }

        return activeChildCount;
    }
}
