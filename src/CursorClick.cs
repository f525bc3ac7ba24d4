/*
 * Keeps a cursor object at the mouse's world position on the z=0 plane, scaled to radius, and
 * enables its circle collider only while the left button is held.
 */
using UnityEngine;

public class CursorClick : MonoBehaviour
{
    public GameObject cursor;
    public float radius;
    public CircleCollider2D circle;

    void Update()
    {
        cursor.transform.localScale = new Vector3(radius, radius, radius);

        Vector3 localEspaco = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        cursor.transform.position = new Vector3(localEspaco.x, localEspaco.y, 0);

        if (Input.GetMouseButton(0))
        {
            circle.enabled = true;
        }
        else
        {
            circle.enabled = false;
        }
    }
}
