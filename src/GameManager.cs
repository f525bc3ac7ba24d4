/*
 * Holds the four rarity lists of ball prefabs and publishes this component through a static field
 * set in Awake.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameManager : MonoBehaviour
{
    public static GameManager gameManager;

    public List<GameObject> normalBalls;
    public List<GameObject> rareBalls;
    public List<GameObject> epicBalls;
    public List<GameObject> legendaryBalls;

    private void Awake()
    {
        gameManager = GetComponent<GameManager>();
    }
}
