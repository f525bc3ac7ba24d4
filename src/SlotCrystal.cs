/*
 * Offers one random ball per slot: NewBall picks a rarity tier, takes a prefab from GameManager's
 * matching list and shows a static copy. AddBall adds that prefab to the machine's spawn list and
 * clears the slot, so each offer can be taken once.
 */
using UnityEngine;

public class SlotCrystal : MonoBehaviour
{
    public GameObject currentBall;
    public GameObject currentBallReally;
    public GameManager manager;
    private void Start()
    {
        manager = GameManager.gameManager;
        NewBall();
    }

    public void AddBall()
    {
        if (currentBall != null)
        {
            Machine.machine.crystals.Add(currentBall);
            DeleteBall();
        }
    }

    public void DeleteBall()
    {
        if (currentBall != null)
        {
            Destroy(currentBallReally);
        }
        currentBall = null;
    }
    public void NewBall()
    {
        DeleteBall();
        // Each tier is a fresh roll: normal 65%, rare 80% of the remaining 35% = 28%, epic 90% of
        // 7% = 6.3%, legendary 0.7%.
        if (Random.Range(1, 101) <= 65)
        {
            currentBall = manager.normalBalls[Random.Range(0, manager.normalBalls.Count)];
        }
        else if (Random.Range(1, 101) <= 80)
        {
            currentBall = manager.rareBalls[Random.Range(0, manager.rareBalls.Count)];
        }
        else if (Random.Range(1, 101) <= 90)
        {
            currentBall = manager.epicBalls[Random.Range(0, manager.epicBalls.Count)];
        }
        else
        {
            currentBall = manager.legendaryBalls[Random.Range(0, manager.legendaryBalls.Count)];
        }

        currentBallReally = Instantiate(currentBall, transform.position, Quaternion.identity);
        Rigidbody2D rb = currentBallReally.GetComponent<Rigidbody2D>();
        // The display copy loses its CrystalObj and becomes kinematic at scale 2 on the UI layer,
        // so it neither shrinks nor scores.
        Destroy(currentBallReally.GetComponent<CrystalObj>());
        currentBallReally.transform.localScale = new Vector2(2, 2);
        rb.bodyType = RigidbodyType2D.Kinematic;
        SpriteRenderer sr = currentBallReally.GetComponent<SpriteRenderer>();
        sr.sortingLayerName = "UI";
        sr.sortingOrder = 11;
    }
}
