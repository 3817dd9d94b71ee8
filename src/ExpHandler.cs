/*
 * Tracks the player's total exp, saved in PlayerPrefs, and shows it as a level title, a level
 * number, a percentage and a slider. Awake builds the level table and loads the saved total.
 * ExpCalculator adds exp and sets a 3 second delay, after which Update moves the displayed value
 * animatedexp toward the total and activates the level-up object gm whenever the displayed level
 * changes. Renderer derives every shown value from animatedexp. Reaching the top level stops
 * rendering until Clearexp resets the total.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ExpHandler : MonoBehaviour
{
    public int totalExp;                     // Gesamt-EXP
     public int levelexpisfinished;
    public float animatedexp;
     private int[] levelThresholds = new int[6];     // Exp-Schwellen pro Level
    private string[] levelNames = new string[6];    // Name der Level
    public float time = 50f;   
    public float timeLeft;
    public float timebeforstart;
     private bool belowMaxLevel = true;
    public Text headerofprogressText;
    public Text levelprozent;
    public Text currentlevelText;
    public Slider mylevelslider;
    public GameObject gm;

    void Awake()
    {
        
        levelNames = new string[] {"", "Laboratory Rat", "Pinky", "\"Nucular\" Scientist", "Crystal Beginner", "Hobby Chemist", "Atomic Student", "Chemical Apprentice", "Ambitious Bonder", "Amateur Alchemist", "Alkane Creator", "Skilled Synthesizer", "Molecular Researcher", "Atomic Expert", "Critical Catalyst", "Elementary Wizard", "Evil Professor", "Nuclear Mastermind", "Brain", "Chemistry God" };
        int numberOfLevels = levelNames.Length;
        // Resized to one threshold per level name, replacing the six-slot array from the field
        // initializer.
        levelThresholds = new int[numberOfLevels];
        levelThresholds[0] = 0;
        for (int i = 1; i < numberOfLevels; i++)
        {
            // Each step grows by 100 more than the last: 0, 100, 300, 600, and so on, up to 19000
            // at index 19.
            levelThresholds[i] = levelThresholds[i - 1] + i * 100;
        }
        



        // Lade die gespeicherten Exp-Werte beim Start der Anwendung
        totalExp = LoadExpData();
        animatedexp = totalExp;
        Renderer();


    }


    void Update()
    {
        timebeforstart -= Time.deltaTime;
        if (timebeforstart < 0 )
        {
            if (animatedexp < totalExp)
            {
                int Levelfrom = ExpToLevl((int)animatedexp);
                // Speed eases out near the target: with time at 50, a gap of 40 or more gives 75
                // exp per second, and a gap near zero gives 15.
                animatedexp += Time.deltaTime * time * Mathf.Min(totalExp - animatedexp + 10, 50) * 0.03f;
                int Levelto = ExpToLevl((int)animatedexp);
                
                // Clamp so the last step doesn't overshoot the real total.
                if (animatedexp > totalExp)
                {
                    animatedexp = totalExp;
                }
               
                if (Levelto != Levelfrom)
                {
                Levelup();
                }
                Renderer();
                
            }
            
        }
        // Counts down the level-up display. Once negative, Levelupoff runs every frame and keeps
        // gm hidden until the next Levelup.
        timeLeft -= Time.deltaTime;
       if (timeLeft<0)
        {
            Levelupoff();
        }

    }


    static void SaveExpData(int exp)
    {
        PlayerPrefs.SetInt("totalexp_expDataSlot", exp);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Loads the total exp as stored under "totalexp_expDataSlot".
    /// </summary>
    /// <returns>The stored total exp, or 0 if no saved exp is found.</returns>
    static int LoadExpData()
    {
        return PlayerPrefs.GetInt("totalexp_expDataSlot", 0);
    }

    public int ExpToLevl(int exp)
    {

        // Returns the first index whose threshold exceeds exp, so 0 gives 1, 150 gives 2, and
        // 19000 or more gives 20.
        for (int i = 0; i < levelThresholds.Length; i++)
        {
            if (exp < levelThresholds[i])
            {
                return i;
            }
        }
        return levelThresholds.Length;
    }
    public int Level(int levelexp)
    {
        return levelexp - 1;
    }
    public string LvlToTitle(int lvl)
    {
        // Level n maps to name index n-1, and the Min keeps levels past the table on the last
        // name.
        return levelNames[Mathf.Min(lvl - 1, levelNames.Length - 1)];
    }
    public float GetProgress(int exp)
    {
        int currentLevel = ExpToLevl(exp)-1;

        // Fraction through the current band, rounded to two places: exp 150 sits in 100..300,
        // giving 1 - 150/200 = 0.25.
        if (currentLevel < levelThresholds.Length - 1)
        {
            return (float)(Math.Round(1 - ((float)levelThresholds[currentLevel + 1] - (float)exp) / ((float)levelThresholds[currentLevel + 1] - (float)levelThresholds[currentLevel]),2));
        }
        else
        {
            Maxlevel();
            // Overwrites the "max Lvl" text that Maxlevel has just set.
            currentlevelText.text = "Lvl: " + levelThresholds.Length + " (max)";
            return 1f;
        }
    }
    public int ExpCalculator(int expcalculation)
    {
        // Adds a fixed 100 per call and saves at once. The shown value catches up in Update after
        // the 3 second delay set below.
        totalExp += 100;
        SaveExpData(totalExp);

        timebeforstart = 3f;
       Debug.Log("Werdem die Exp übergeben?" + totalExp);
         return totalExp;
    }
    public void Clearexp()
    {
        animatedexp = 0;
        totalExp = 0;
        SaveExpData(totalExp);
        // Back below the top level, the display is updated again.
        belowMaxLevel = true;
        Renderer();
    }

    public void Renderer()
    {
        int Level = ExpToLevl((int)animatedexp);
        string LvlTitle = LvlToTitle(ExpToLevl((int)animatedexp));
        // Must run before the belowMaxLevel check: at the cap it turns the flag off, so the slider
        // block below never reads threshold index 20.
        float Prozent = GetProgress((int)animatedexp);
        int levelNumber = this.Level(ExpToLevl((int)animatedexp));
        Prozent *= 100;
        if (belowMaxLevel)
        {
            headerofprogressText.text = LvlTitle;
            levelprozent.text = Prozent + "%";
            levelNumber = levelNumber + 1;
            currentlevelText.text = "Lvl: " + levelNumber;
            // The slider spans the current band, for example 100 to 300 for exp 150 at level 2.
            mylevelslider.maxValue = levelThresholds[Level];
            mylevelslider.minValue = levelThresholds[Level - 1];

            mylevelslider.value = animatedexp; 
        }
    }
    
    public void Levelup()
    {
        gm.SetActive(true);
        timeLeft = 4f;
    }

    public void Levelupoff()
    {
        gm.SetActive(false);
        timeLeft = 0f;
    }
    public void Maxlevel()
    {
        belowMaxLevel = false;
        currentlevelText.text = "max Lvl";
        levelprozent.text = "100%";
        mylevelslider.maxValue = 1;
        mylevelslider.value = 1;
        gm.SetActive(false);
    }

}
