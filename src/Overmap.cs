/*
 * Scrolls a town map by dragging and controls entry to each town. Awake collects the OvermapTown
 * components under townsContainer and sets its starting offset. Each drag moves the container by
 * the pointer delta, kept within fixed bounds. UpdateLockStates asks every town to recompute its
 * lock, and a town's button reports back through OnClick, which loads that town's map only when it
 * is unlocked.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Behaviour implementing the scrolling and locking controls of the Overmap.
/// </summary>
public class Overmap : MonoBehaviour, IDragHandler
{
    /// <summary>
    /// Will cache the array of <see cref="OvermapTown"/> components within children of <see cref="townsContainer"/>.
    /// </summary>
    public OvermapTown[] towns
    {
        get;
        private set;
    }

    /// <summary>
    /// Reference to the RectTransform of the container that has all town icons as children.
    /// </summary>
    [SerializeField]
    RectTransform townsContainer;

    /// <summary>
    /// Min and Max values to control the container scroll. Two values: MinX and MaxX.
    /// </summary>
    float[] minMaxX = new float[] { -500, 760 };

    /// <summary>
    /// Min and Max values to control the container scroll. Two values: MinY and MaxY.
    /// </summary>
    float[] minMaxY = new float[] { -130, 330 };

    void Awake()
    {
        // cache the towns from the container.
        towns = townsContainer.GetComponentsInChildren<OvermapTown>();

        // center the container ¬_¬.
        townsContainer.anchoredPosition = new Vector2(690, 130);
    }

    /// <summary>
    /// Will perform a check on all town icons for locked states.
    /// </summary>
    public void UpdateLockStates()
    {
        // towns is filled in Awake, so calling this before Awake throws on the null array.
        foreach (var town in towns)
        {
            town.CheckLockStatus();
        }
    }

    public void OnClick(OvermapTown t)
    {
        if (!t.isLocked)
            Main.Instance.LoadMap(t.townId);
    }

    public void OnDrag(PointerEventData eventData)
    {
        Vector2 position = townsContainer.anchoredPosition;

        // Example: at (700, 300), a delta of (100, 50) gives (800, 350), which the clamps below
        // pull back to (760, 330).
        position += eventData.delta;

        position.x = Mathf.Clamp(position.x, minMaxX[0], minMaxX[1]);
        position.y = Mathf.Clamp(position.y, minMaxY[0], minMaxY[1]);

        townsContainer.anchoredPosition = position;
    }


}
