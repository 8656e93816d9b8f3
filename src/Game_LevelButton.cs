/*
 * Labels a level button with the number in its object name, locks it by the saved unlock count and
 * starts its zero-based level when pressed.
 */
using UnityEngine;
using UnityEngine.UI;

public class Game_LevelButton : MonoBehaviour
{
    int Num;
    public Text lvlnum;

    private void Awake()
    {
        if (PlayerPrefs.GetInt("LevelsUnlocked") < 1)
        {
            PlayerPrefs.SetInt("LevelsUnlocked", 1);
        }
    }

    private void OnEnable()
    {
        // Num keeps the last piece's parse, and a failed parse sets 0, so the name must end in its
        // number: "Level12" gives 12.
        string[] Nums = System.Text.RegularExpressions.Regex.Split(transform.name, @"\D+");
        foreach (string value in Nums)
        {
            int.TryParse(value, out Num);
        }

        if(Num < 10)
            lvlnum.text = "0" + Num;
        else
            lvlnum.text = Num.ToString();


        // Button n is open when n - 1 is below LevelsUnlocked; with the default 1 only button 1
        // is.
        if (Num - 1 < PlayerPrefs.GetInt("LevelsUnlocked"))
        {
            transform.Find("LevelLock").gameObject.SetActive(false);
        }
        else
            transform.Find("LevelLock").gameObject.SetActive(true);
    }

    public void LevelButtonPressed()
    {
        Debug.Log("Num: " + (Num-1));
        Debug.Log(PlayerPrefs.GetInt("LevelsUnlocked", 1));

        if (Num - 1 < PlayerPrefs.GetInt("LevelsUnlocked", 1))
            GameManager.Instance.StartGame(Num - 1);
    }
}
