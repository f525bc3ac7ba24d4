/*
 * Runs each falling crystal piece. Every frame it shrinks by a breaking amount that keeps growing,
 * and it is destroyed once it is small enough. A click, a drag or a cursor touch splits a large
 * piece into two half-size clones. A piece below scale 1 that touches a Block scores once into the
 * shared Machine. Collisions with other crystals apply element rules such as freezing, lava,
 * water, eating and breaking, and these often replace this object with other prefabs.
 */
using System.Collections;
using BigInteger = System.Numerics.BigInteger;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;

public class CrystalObj : MonoBehaviour, IPointerClickHandler, IPointerMoveHandler, IPointerDownHandler
{
    /// <summary>
    /// Scales price when the piece scores; as a BigInteger it can keep growing through fish and
    /// eating without overflowing.
    /// </summary>
    public BigInteger multiplier = 1;
    public int price;
    public float giveMult = 1.2f;
    public bool isChecked;
    [Range(1, 1.99f)]
    public float protection;
    /// <summary>
    /// Amount taken off each scale axis every frame; Update compounds it, so it also sets how fast
    /// that loss speeds up.
    /// </summary>
    public float breaking;
    public float maxWeight = 9999;
    public BigInteger points;
    public string SpecialTag;
    public bool isLaved;
    public bool isFreezed;
    private float timeToFroze = 3;
    public bool isSmiled;
    public bool isPepel;
    public bool isWater;
    public bool isPar;
    public bool isCloud;
    public bool isGoldBall;
    public bool isWashable;
    public bool isEat;
    public bool isFood;
    public bool isFireble;
    public bool isBreakable;
    public bool isBreaking;
    public bool cantClick;
    public bool isFreazable;
    private bool isDublicated = false;
    public bool isDestroyOnCollision;
    public bool sharp;
    public SpriteRenderer spr;
    public float spining;
    public GameObject smileBall;
    public GameObject par;
    public GameObject water;
    public GameObject gold_Bar;
    public GameObject washed;
    public GameObject cut;
    public GameObject fired;
    public GameObject[] onDestroy;
    public GameObject[] brokenNormal;
    public GameObject[] brokenRare;
    public GameObject[] brokenEpic;
    public GameObject[] brokenLegendary;
    public GameObject spawn;
    public float intervalSpawn;

    /// <summary>
    /// Dragging with the button held splits each unscored piece the pointer crosses; mouseDown is
    /// kept by Machine's Update.
    /// </summary>
    public void OnPointerMove(PointerEventData eventData)
    {
        if (!isChecked)
            if (Machine.machine.mouseDown)
                Clicked();
    }
    public void OnPointerDown(PointerEventData eventData)
    {
        if (!isChecked)
            Clicked();
    }

    private void Start()
    {
        spr = GetComponent<SpriteRenderer>();

        // Keeps breaking above zero; Update only multiplies it, so at zero it would never grow and
        // the piece would never shrink away.
        breaking += 0.0000001f;

        if (spawn != null)
        {
            StartCoroutine(Spawner());
        }
    }

    /// <summary>
    /// Runs for the object's lifetime, spawning the spawn prefab here every intervalSpawn seconds
    /// and doubling breaking each time, so a spawner shrinks faster with each child.
    /// </summary>
    public IEnumerator Spawner()
    {
        while (true)
        {
            Instantiate(spawn, transform.position, Quaternion.identity);
            breaking *= 2;
            yield return new WaitForSeconds(intervalSpawn);
        }
    }

    void Update()
    {
        // breaking grows by half its value per second, roughly ×1.65 per second; scored pieces add
        // 2 more per second, roughly ×12, so they vanish quickly.
        breaking += (breaking * Time.deltaTime) / 2;
        if (isChecked)
            breaking += (breaking * Time.deltaTime) * 2;
        // Flags are reset before cloning, so when the freeze ends, the three one-third copies are
        // unfrozen, cannot freeze again and keep the tripled price; small or unclickable pieces
        // just vanish.
        if (isFreezed)
        {
            isLaved = false;
            isFireble = false;
            if(SpecialTag != "Vortex")
                spr.color = Color.blue;
            timeToFroze -= Time.deltaTime;
            if (timeToFroze <= 0)
            {
                spr.color = Color.white;
                isFreazable = false;
                isFreezed = false;
                price *= 3;
                if (!cantClick && transform.localScale.x > 0.5f)
                {
                    Instantiate(gameObject).transform.localScale /= 3;
                    Instantiate(gameObject).transform.localScale /= 3;
                    Instantiate(gameObject).transform.localScale /= 3;
                }
                Destroy(gameObject);
            }
        }

        transform.Rotate(0, 0, -spining);

        // Burning pieces turn orange and take a fixed 0.0005 more breaking each frame.
        if (isLaved && isFireble)
        {
            spr.color = new Color(1, 0.647f, 0);
            breaking += 0.0005f;
        }
        // Layer follows scale: below 1 it moves to 8 unless already on 8 or the exit layer 10;
        // above 1 it uses 7; exactly 1 keeps the current layer.
        if (transform.localScale.x < 1f && gameObject.layer != 8 && gameObject.layer != 10)
            gameObject.layer = 8;
        if (transform.localScale.x > 1f)
            gameObject.layer = 7;

        if (transform.localScale.x > 0.01f)
        {
            transform.localScale = new Vector2(transform.localScale.x - breaking, transform.localScale.y - breaking);
            if (isPar)
            {
                transform.localScale = new Vector2(transform.localScale.x - 0.0001f, transform.localScale.y - 0.0001f);

            }
        }
        else
        {
            // At scale 0.01 or less the piece is removed, and a burning piece that is clickable
            // and unscored leaves its fired prefab.
            if (fired != null)
                if (isLaved && !cantClick && !isChecked)
                    Instantiate(fired, transform.position, transform.rotation);

            Destroy(gameObject);
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (!isChecked)
            Clicked();
    }

    async void OnTriggerEnter2D(Collider2D collision)
    {
        // Only unscored pieces below scale 1 score on a Block; scoring marks the crystal checked so
        // clicks no longer split it, and points are added only while a round is playing.
        if (!isChecked && transform.localScale.x < 1f && collision.gameObject.CompareTag("Block"))
        {
            isChecked = true;
            breaking += 0.001f;
            Destroy(gameObject, 5);
            if (Machine.machine.playing)
                Machine.machine.points += multiplier * price;
        }

        // Exit moves the piece to layer 10 and destroys it three seconds later; the this != null
        // check skips Destroy if Unity already destroyed the object during the wait.
        if (collision.gameObject.CompareTag("Exit"))
        {
            gameObject.layer = 10;
            await Task.Delay(3000);
            if (this != null)
                Destroy(gameObject);
        }
        // The cursor circle is enabled only while the button is held; this path calls Clicked
        // without checking isChecked.
        if (collision.gameObject.CompareTag("Cursor"))
        {
            Clicked();
        }
    }

    /// <summary>
    /// Rules are tested in order and do not exclude each other; Destroy takes effect at frame end,
    /// so a piece removed by one rule still meets the rest.
    /// </summary>
    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.gameObject.GetComponent<CrystalObj>() != null)
        {
            CrystalObj cr = collision.gameObject.GetComponent<CrystalObj>();
            if (SpecialTag == "Fish" && cr.isWater == true)
            {
                Destroy(cr.gameObject);
                // m + 2m triples the multiplier (4 becomes 12), and each drink grows the fish by
                // 1%.
                multiplier += multiplier * 2;
                transform.localScale *= 1.01f;
            }
            if (cut != null && cr.sharp)
            {
                Instantiate(cut, transform.position, transform.rotation);
                Instantiate(cut, transform.position, transform.rotation);
                Destroy(gameObject);
            }
            if (isBreakable && cr.isBreaking)
            {
                // Each tier is a fresh roll of 1 to 100: normal 80%, rare 80% of the rest = 16%,
                // epic 95% of the last 4% = 3.8%, legendary 0.2%.
                if (Random.Range(1, 101) <= 80)
                    Instantiate(brokenNormal[Random.Range(0, brokenNormal.Length)], transform.position, transform.rotation);
                else if (Random.Range(1, 101) <= 80)
                    Instantiate(brokenRare[Random.Range(0, brokenRare.Length)], transform.position, transform.rotation);
                else if (Random.Range(1, 101) <= 95)
                    Instantiate(brokenEpic[Random.Range(0, brokenEpic.Length)], transform.position, transform.rotation);
                else
                    Instantiate(brokenLegendary[Random.Range(0, brokenLegendary.Length)], transform.position, transform.rotation);
                Destroy(gameObject);
            }
            if (cr.isFreezed && isFreazable)
            {
                isFreezed = true;
            }
            if (isEat && !isChecked)
            {
                if (cr.isFood)
                {
                    // giveMult is cast to int first, so the default 1.2 leaves multiplier
                    // unchanged and 2.7 doubles it; scale still grows by giveMult/1000.
                    multiplier = multiplier * (int)cr.giveMult;
                    transform.localScale = new Vector2(transform.localScale.x + (cr.giveMult / 1000), transform.localScale.y + (cr.giveMult / 1000));
                    Destroy(cr.gameObject);
                }
            }
            if (isWashable && cr.isWater)
            {
                Instantiate(washed, transform.position, transform.rotation);
                Destroy(gameObject);
            }
            if (cr.isSmiled && !isSmiled)
            {
                isSmiled = true;
                Instantiate(smileBall, transform.position, transform.rotation);
                Destroy(gameObject);
            }
            // On lava contact a flammable piece catches fire and, unless smiled or at scale 0.3 or
            // below, spawns one already-burning half-size copy; clouds become water and water
            // becomes par.
            if (cr.isLaved && !isLaved && isFireble)
                if (!isWater)
                    if (!isCloud)
                    {
                        isLaved = true;
                        if (!isSmiled && transform.localScale.x > 0.3f)
                        {
                            Instantiate(gameObject).transform.localScale /= 2;
                        }
                    }
                    else
                    {
                        Instantiate(water, transform.position, transform.rotation);
                        Destroy(gameObject);
                    }
                else
                {
                    Instantiate(par, transform.position, transform.rotation);
                    Destroy(gameObject);
                }
            // Leaves one random onDestroy prefab, or splits through Clicked when the array is
            // empty, and then destroys this piece.
            if (isDestroyOnCollision)
            {
                if (onDestroy.Length != 0)
                {
                    Instantiate(onDestroy[Random.Range(0, onDestroy.Length)], transform.position, transform.rotation);
                }
                else
                {
                    Clicked();
                }
                Destroy(gameObject);
            }
            // A body with mass at or above maxWeight (9999 by default) crushes this piece the same
            // way.
            if (collision.gameObject.GetComponent<Rigidbody2D>().mass >= maxWeight)
            {
                if (onDestroy.Length != 0)
                {
                    Instantiate(onDestroy[Random.Range(0, onDestroy.Length)], transform.position, transform.rotation);
                }
                else
                {
                    Clicked();
                }
                Destroy(gameObject);
            }
        }
    }

    /// <summary>
    /// Splits a piece above scale 0.8 that is neither isPepel nor cantClick into two half-scale
    /// clones, each with a tenth of its breaking and its multiplier copied; scale 1.2 gives two 0.6
    /// pieces, too small to split again.
    /// </summary>
    public void Clicked()
    {
        if (transform.localScale.x > 0.8f && !isPepel && !cantClick)
        {
            GameObject gm = Instantiate(gameObject);
            CrystalObj cr = gm.GetComponent<CrystalObj>();
            cr.breaking /= 10;
            cr.multiplier = multiplier;
            gm.transform.localScale /= 2;

            GameObject a = Instantiate(gameObject);
            cr = a.GetComponent<CrystalObj>();
            cr.breaking /= 10;
            a.transform.localScale /= 2;
            cr.multiplier = multiplier;

            Destroy(gameObject);
        }
    }
}
