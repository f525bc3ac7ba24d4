/*
 * Routes a pointer click on this UI element to the machine's round start, the linked slot's
 * add-ball action, or both, depending on which flags are set.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ButtonScript : MonoBehaviour, IPointerClickHandler
{
    public bool StartGame;
    public bool AddBall;
    public SlotCrystal SlotCrystal;

    public void OnPointerClick(PointerEventData eventData)
    {
        if (StartGame)
        {
            Machine.machine.StartRound();
        }

        if (AddBall)
        {
            SlotCrystal.AddBall();
        }
    }
}
