/*
 * Test tool that keeps its object under the mouse and lets the user pick up, drop, weld and
 * activate Part objects. With nothing held, a left release picks up the part under the cursor if
 * it is collectable. While a part is held, a left release welds it to the part this object's
 * trigger overlaps, or drops it if none is overlapped. A right release activates the part under
 * the cursor, and the trigger callbacks keep the selection, which is only set while holding.
 */
using UnityEngine;

public class MouseTest : MonoBehaviour {
    private Part heldPart;
    private Part selection;

    private void Start()
    {

    }

    private void Update()
    {
        transform.position = GetMouseWorldPosition();

        if (heldPart != null)
        {
            heldPart.transform.position = GetMouseWorldPosition();

            if (Input.GetMouseButtonUp(0))
            {
                if (selection != null)
                {
                    // If Weld returns false, the part stays held and the selection stays set, so
                    // another release tries again.
                    if (heldPart.Weld(selection))
                    {
                        selection.SetSelected(false, 0);
                        selection = null;
                        heldPart = null;
                    }
                }
                else
                {
                    heldPart.Drop(Vector2.zero);
                    heldPart = null;
                }
            }
        }
        else
        {
            if (Input.GetMouseButtonUp(0))
            {
                heldPart = GetPartInRange();
                if (heldPart != null)
                {
                    if(heldPart.GetCollectable(-1))
                    {
                        heldPart.Collect(null);
                    }
                    else
                    {
                        // A part that is not collectable is not held.
                        heldPart = null;
                    }
                }
            }
        }

        if (Input.GetMouseButtonUp(1))
        {
            Part part = GetPartInRange();
            if (part != null)
            {
                part.Activate();
            }
        }
    }

    private Part GetPartInRange()
    {
        Vector2 pos = GetMouseWorldPosition();
        // A cast with zero direction and zero distance acts as a point query; the first hit that
        // carries a Part wins.
        RaycastHit2D[] hits = Physics2D.RaycastAll(pos, Vector2.zero, 0f);

        foreach (RaycastHit2D hit in hits)
        {
            if (hit)
            {
                Part part = hit.transform.GetComponent<Part>();
                if (part != null)
                {
                    return part;
                }
            }
        }

        return null;
    }

    private Vector2 GetMouseWorldPosition()
    {
        // Keeps only x and y, since parts move on the 2D plane.
        return new Vector2(Camera.main.ScreenToWorldPoint(Input.mousePosition).x,
                Camera.main.ScreenToWorldPoint(Input.mousePosition).y);
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (heldPart != null)
        {
            // Only parts on an enabled-part layer can become the weld target.
            if (Constants.LAYER_PART_ENABLED.IsSet(collision.gameObject.layer))
            {
                selection = collision.gameObject.GetComponent<Part>();
                Part part = collision.GetComponent<Part>();
                if (part != null)
                {
                    part.SetSelected(true, 0);
                }
            }
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (Constants.LAYER_PART_ENABLED.IsSet(collision.gameObject.layer))
        {
            // Clears the selection only when the collider leaving is the selected part.
            if (selection != null && selection.gameObject == collision.gameObject)
            {
                selection.SetSelected(false, 0);
                selection = null;
            }
        }
    }
}
