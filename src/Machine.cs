/*
 * Runs rounds as a scene singleton. Update drops crystalsLeft pieces one at a time, alternating
 * between the right and left spawn points every secondsInterval seconds, and ends the round once
 * points reach needPoints. EndRound raises level and difficulty, shows the menu and rolls new
 * offers in the three slots. StartRound clears the slots and sizes the next round. Clean runs in
 * an endless loop that pulses the exit trigger, and the pause between pulses shrinks as level
 * rises.
 */
using System.Collections.Generic;
using BigInteger = System.Numerics.BigInteger;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;

public class Machine : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, before any Start runs, so other components can reach this instance
    /// through it.
    /// </summary>
    public static Machine machine;

    public bool isRight;
    public bool isLeft;

    public int crystalsLeft = 30;
    public float secondsInterval = 0.5f;

    public Transform rightSpawn;
    public Transform leftSpawn;

    public float timer;
    public List<GameObject> crystals;

    public BigInteger points;
    public BigInteger needPoints;

    private float mult = 2;
    public BigInteger difficulty = 1;
    public int level = 1;

    public GameObject menu;

    public bool playing;

    public TextMeshProUGUI pointsText;

    public GameObject ExitTrigger;
    public SlotCrystal slotCr1;
    public SlotCrystal slotCr2;
    public SlotCrystal slotCr3;

    public bool mouseDown;

    public int money;

    private void Awake()
    {
        machine = GetComponent<Machine>();
    }
    private void Start()
    {
        // playing starts false, so the first round begins here; Clean then starts its repeating
        // cycle.
        StartRound();

        Clean();
    }
    private void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            mouseDown = true;
        }
        if (Input.GetMouseButtonUp(0))
        {
            mouseDown = false;
        }

        if (points >= needPoints && playing)
            EndRound();

        if (!playing)
        {
            // Values of a billion or more switch to the "0.00e0" format; during play each side of
            // the score is formatted on its own.
            if (points >= 1000000000)
                pointsText.text = points.ToString("0.00e0");
            else
                pointsText.text = points.ToString();
        }

        if (playing)
            if (points >= 1000000000 && needPoints >= 1000000000)
                pointsText.text = points.ToString("0.00e0") + "/" + needPoints.ToString("0.00e0");
            else if (points >= 1000000000 && needPoints < 1000000000)
                pointsText.text = points.ToString("0.00e0") + "/" + needPoints.ToString();
            else if (points < 1000000000 && needPoints >= 1000000000)
                pointsText.text = points.ToString() + "/" + needPoints.ToString("0.00e0");
            else if (points < 1000000000 && needPoints < 1000000000)
                pointsText.text = points.ToString() + "/" + needPoints.ToString();

        if (crystalsLeft > 0)
        {
            timer -= Time.deltaTime;

            if (timer <= 0)
            {
                // isRight picks the side and both flags swap after each spawn; timer resets only
                // after a spawn, so pieces leave one per interval.
                if (isRight)
                {
                    Instantiate(crystals[Random.Range(0, crystals.Count)], rightSpawn.position, Quaternion.identity);
                    isRight = false;
                    isLeft = true;
                    crystalsLeft--;
                }
                else
                {
                    Instantiate(crystals[Random.Range(0, crystals.Count)], leftSpawn.position, Quaternion.identity);
                    isRight = true;
                    isLeft = false;
                    crystalsLeft--;
                }

                timer = secondsInterval;
            }
        }
    }

    public void EndRound()
    {
        // Setting crystalsLeft to zero stops spawning. difficulty is multiplied by mult each
        // round, and from level 20 on mult itself doubles (2, 4, 8…), so the target grows faster
        // and faster.
        crystalsLeft = 0;
        playing = false;
        level++;
        difficulty *= (BigInteger)mult;
        if (level >= 20)
            mult *= 2;
        menu.SetActive(true);
        slotCr1.NewBall();
        slotCr2.NewBall();
        slotCr3.NewBall();
    }

    public async void StartRound()
    {
        if (!playing)
        {
            slotCr1.DeleteBall();
            slotCr2.DeleteBall();
            slotCr3.DeleteBall();
            menu.SetActive(false);
            ExitTrigger.SetActive(true);
            needPoints = 2000000000;
            points = 0;
            // 23 pieces per level times a random 0.6 to 1.5, truncated; level 3 gives 41 to 103.
            crystalsLeft = (int)((23 * level) * Random.Range(0.6f, 1.5f));
            // Target is level squared times difficulty times 15 times 0.4 to 1.6, e.g. level 2
            // with difficulty 2 gives 48 to 192.
            needPoints = level * difficulty * (BigInteger)(level * 15 * Random.Range(0.4f, 1.6f));
            playing = true;
            // playing is already true before the wait, so a second call during these 500 ms does
            // nothing.
            await Task.Delay(500);
            ExitTrigger.SetActive(false);
        }
    }

    public async void Clean()
    {
        ExitTrigger.SetActive(true);
        await Task.Delay(500);
        ExitTrigger.SetActive(false);
        // The pause is 25000/level ms in integer division: 25 s at level 1, 1250 ms at level 20;
        // level starts at 1 and only rises, so the divisor stays positive.
        await Task.Delay(25000 / level);
        Clean();
    }
}
