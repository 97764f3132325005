/*
 * Builds a grid menu of ListMenuItem objects from serialized item data, then each frame turns menu
 * input into item actions, selection moves and scrolling. Every method shares two lists:
 * m_itemsAll holds every created item in data order, and m_items holds only the visible ones.
 * m_items is what m_selectedItem, rows, columns and scrolling index into. Items are created lazily
 * by Initialise, either on Start or on the first AddItem. Callers can address items by an enum
 * whose member names match item names, through a cached map that is discarded whenever items are
 * added, inserted or removed. Setters called before any item exists write into the item data
 * instead, so their values apply when the items are built.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class ListMenu : MonoBehaviour
{
    public enum eActionInput
    {
        OkOnly,
        OkLeftRight,
        LeftRightOnly,
    }

    /// <summary>
    /// Passed to every item's Initialise and used as the receiver of the back item's message; when
    /// null, that message goes up the hierarchy instead.
    /// </summary>
    [SerializeField]
    private GameObject m_owner = null;

    [SerializeField]
    private ListMenuItem m_prefabDefaultItem = null;


    /// <summary>
    /// Number of rows shown at once; 0 turns off scrolling, the arrows and the hiding of rows
    /// outside the window.
    /// </summary>
    [SerializeField]
    private int m_maxItems = 0;
    [SerializeField]
    private float m_itemSpacing = 10f;

    /// <summary>
    /// Items fill rows left to right, so item i sits at row i / m_columns and column i % m_columns;
    /// must be at least 1, since those divisions use it.
    /// </summary>
    [SerializeField]
    private int m_columns = 1;
    [SerializeField]
    private float m_columnSpacing = 10f;

    [SerializeField]
    private GameObject m_prefabArrow = null;
    [SerializeField]
    private GameObject m_prefabIndicator = null;
    [SerializeField]
    private Vector2 m_arrowOffset = Vector2.zero;

    // name of item to automatically action if player presses Back button
    [Tooltip("Name of item to automatically action if player presses Back button")]
    [SerializeField]
    private string m_backItemName = string.Empty;

    /// <summary>
    /// Item definitions that Initialise builds in list order; name lookups fall back to these
    /// entries while no item has been created.
    /// </summary>
    [SerializeField]
    public List<ListMenuItemData> m_itemsData = new List<ListMenuItemData>();

    /// <summary>
    /// Invoked once Initialise has created the items from m_itemsData.
    /// </summary>
    public Action OnInitialise;
    /// <summary>
    /// Invoked after the selected item reports that OK, Left or Right actioned it; the Back path
    /// does not invoke it.
    /// </summary>
    public Action OnAction;

    private bool m_initialised = false;

    /// <summary>
    /// m_activeLastUpdate holds m_active as seen by the previous Update, so Update can detect the
    /// frame the menu becomes active.
    /// </summary>
    private bool m_active = true;
    private bool m_activeLastUpdate = true;

    private PlayerData m_playerData = null;

    /// <summary>
    /// Index of the first row inside the visible window when m_maxItems limits the rows.
    /// </summary>
    private int m_scrollOffset = 0;

    private GameObject m_arrowUp = null;
    private GameObject m_arrowDown = null;

    private GameObject m_indicator = null;

    /// <summary>
    /// Visible items in display order; item ids from the enum and name lookups index m_itemsAll
    /// instead, which also keeps hidden items.
    /// </summary>
    private List<ListMenuItem> m_items = new List<ListMenuItem>();
    private List<ListMenuItem> m_itemsAll = new List<ListMenuItem>();
    /// <summary>
    /// Index into m_items, not m_itemsAll; -1 when nothing is selected.
    /// </summary>
    private int m_selectedItem = -1;

    // maps enums to menu item indexes
    private int[] m_enumToIdMap = null;
    // maps menu item indexes back to enums
    private int[] m_idToEnumMap = null;


    public void SetOwner(GameObject owner)
    {
        m_owner = owner;
    }

    public void SetPlayerData(PlayerData data)
    {
        m_playerData = data;

        // Hidden items receive the data too; items created later get it through their Initialise.
        foreach (ListMenuItem item in m_itemsAll)
        {
            item.SetPlayerData(m_playerData);
        }
    }

    /// <summary>
    /// Resolves the enum through the name map to an m_itemsAll index, so hidden items are found as
    /// well; returns null when no item has that name.
    /// </summary>
    public ListMenuItem GetItem<tEnum>(tEnum id) where tEnum : struct, IConvertible
    {
        int itemId = GetItemId(id);
        if (m_itemsAll.IsIndexValid(itemId))
        {
            return m_itemsAll[itemId];
        }
        return null;
    }

    public void SetSelectedItem<tEnum>(tEnum id) where tEnum : struct, IConvertible
    {
        SetSelectedItem(GetItemId(id));
    }

    /// <summary>
    /// Out-of-range ids are ignored. The select and deselect callbacks fire only when the index
    /// changes, but the indicator is repositioned either way.
    /// </summary>
    public void SetSelectedItem(int itemId)
    {
        if (m_items.IsIndexValid(itemId))
        {
            int lastSelectedItem = m_selectedItem;
            m_selectedItem = itemId;

            if (lastSelectedItem != itemId)
            {
                if (m_items.IsIndexValid(lastSelectedItem))
                {
                    m_items[lastSelectedItem].OnDeselect();
                }

                m_items[m_selectedItem].OnSelect(true);
            }

            UpdateIndicatorPos();
        }
    }

    public int GetSelectedId()
    {
        return m_selectedItem;
    }

    /// <summary>
    /// Compares item objects rather than indexes, because the enum lookup indexes m_itemsAll while
    /// the selection indexes m_items.
    /// </summary>
    public bool GetIsSelected<tEnum>(tEnum id) where tEnum : struct, IConvertible
    {
        ListMenuItem item = GetItem(id);
        return item != null && m_items.IsIndexValid(m_selectedItem) && item == m_items[m_selectedItem];
    }

    public string GetSelectedText()
    {
        if (m_items.IsIndexValid(m_selectedItem))
        {
            return m_items[m_selectedItem].GetText();
        }
        return string.Empty;
    }

    public void SetSelectedText(string text)
    {
        if (m_items.IsIndexValid(m_selectedItem))
        {
            m_items[m_selectedItem].SetText(text);
        }
    }

    public string GetSelectedDescription()
    {
        if (m_items.IsIndexValid(m_selectedItem))
        {
            return m_items[m_selectedItem].GetDescription();
        }
        return string.Empty;
    }

    public void SetItemText<tEnum>(tEnum id, string text) where tEnum : struct, IConvertible
    {
        SetItemText(GetItemId(id), text);
    }

    /// <summary>
    /// If the item has not been created yet, the text is stored in its data entry, which AddItem
    /// later passes to the new item.
    /// </summary>
    public void SetItemText(int itemId, string text)
    {
        if (m_itemsAll.IsIndexValid(itemId))
        {
            m_itemsAll[itemId].SetText(text);
        }
        else if (m_itemsData.IsIndexValid(itemId))
        {
            m_itemsData[itemId].m_text = text;
        }
    }

    public void SetItemDescription<tEnum>(tEnum id, string text) where tEnum : struct, IConvertible
    {
        SetItemDescription(GetItemId(id), text);
    }

    /// <summary>
    /// Same fallback to m_itemsData as SetItemText.
    /// </summary>
    public void SetItemDescription(int itemId, string text)
    {
        if (m_itemsAll.IsIndexValid(itemId))
        {
            m_itemsAll[itemId].SetDescription(text);
        }
        else if (m_itemsData.IsIndexValid(itemId))
        {
            m_itemsData[itemId].m_description = text;
        }
    }

    // Get the last button the player pressed to action this item
    public PlayerInput GetItemLastActionPlayerInput<tEnum>(tEnum id) where tEnum : struct, IConvertible
    {
        return GetItemLastActionPlayerInput(GetItemId(id));
    }

    /// <summary>
    /// Takes an m_itemsAll index; returns null when it is out of range.
    /// </summary>
    public PlayerInput GetItemLastActionPlayerInput(int allItemsId)
    {
        if (m_itemsAll.IsIndexValid(allItemsId))
        {
            return m_itemsAll[allItemsId].GetLastActionPlayerInput();
        }
        return null;
    }

    public void SetItemEnabled<tEnum>(tEnum id, bool enabled) where tEnum : struct, IConvertible
    {
        SetItemEnabled(GetItemId(id), enabled);
    }

    /// <summary>
    /// Only created items change; there is no fallback to m_itemsData. The selected item is tracked
    /// by object and looked up again, and the first enabled item is picked only when none ends up
    /// selected.
    /// </summary>
    public void SetItemEnabled(int itemId, bool enabled)
    {
        if (m_itemsAll.IsIndexValid(itemId))
        {
            ListMenuItem oldSelectedItem = m_items.IsIndexValid(m_selectedItem) ? m_items[m_selectedItem] : null;

            m_itemsAll[itemId].SetEnabled(enabled);

            m_selectedItem = m_items.FindIndex((item) => item == oldSelectedItem);
            if (m_selectedItem < 0)
            {
               SelectFirstEnabledItem();
            }
        }
    }

    public void SetItemVisible<tEnum>(tEnum id, bool visible) where tEnum : struct, IConvertible
    {
        SetItemVisible(GetItemId(id), visible);
    }

    public void SetItemVisible(int itemId, bool visible)
    {
        // Acts only when the visibility really changes, which also keeps an item from entering
        // m_items twice.
        if (m_itemsAll.IsIndexValid(itemId) && m_itemsAll[itemId].GetVisible() != visible)
        {
            m_itemsAll[itemId].SetVisible(visible);

            ListMenuItem oldSelectedItem = m_items.IsIndexValid(m_selectedItem) ? m_items[m_selectedItem] : null;

            // Hiding removes the item from m_items, so every later visible item moves one index
            // and grid cell back.
            if (!visible)
            {
                m_items.Remove(m_itemsAll[itemId]);
                m_itemsAll[itemId].gameObject.SetActive(false);

            }
            else if (!m_items.Exists((item) => item == m_itemsAll[itemId]))
            {
                // Inserts after the nearest earlier visible item in m_itemsAll, keeping m_items in
                // data order. Example: with A, B, C, D where B and C are hidden, showing C scans B
                // (hidden), then A (m_items index 0), so C goes in at index 1; with no earlier
                // visible item it goes first.
                int insert = 0;
                for (int i = itemId - 1; i >= 0; --i)
                {
                    ListMenuItem prevItem = m_itemsAll[i];
                    if (prevItem.GetVisible())
                    {
                        insert = m_items.FindIndex((item) => item == prevItem) + 1;
                        break;
                    }
                }

                m_items.Insert(insert, m_itemsAll[itemId]);
                m_itemsAll[itemId].gameObject.SetActive(true);
            }

            UpdateItemPositions();

            // Indexes shifted, so the previous selection is found again by object; if it was just
            // hidden, the search fails and the first enabled item is selected.
            m_selectedItem = m_items.FindIndex((item) => item == oldSelectedItem);
            if (m_selectedItem < 0)
            {
                SelectFirstEnabledItem();
            }
        }
        else if (!m_itemsAll.IsIndexValid(itemId) && m_itemsData.IsIndexValid(itemId))
        {
            // Before the items exist, the flag is stored in the data entry that will be used to
            // build the item.
            m_itemsData[itemId].m_visible = visible;
        }
    }

    /// <summary>
    /// Editor previews use DestroyImmediate because Destroy cannot run in edit mode. Entries whose
    /// objects are already gone compare equal to null and are skipped.
    /// </summary>
    public void Clear(bool inEditor = false)
    {
        foreach (ListMenuItem item in m_itemsAll)
        {
            if (item == null)
            {
                continue;
            }

            if (inEditor)
            {
                DestroyImmediate(item.gameObject);
            }
            else
            {
                Destroy(item.gameObject);
            }
        }
        m_itemsAll.Clear();
        m_items.Clear();

        m_selectedItem = -1;
        m_scrollOffset = 0;
    }

    public int GetItemCount()
    {
        // Counts visible items only.
        return m_items.Count;
    }

    public ListMenuItem AddItem(ListMenuItemData data, bool inEditor = false)
    {
        // Outside the editor, the first call runs Initialise, which creates every m_itemsData
        // entry first; this item is then appended after them.
        if (!m_initialised && !inEditor)
        {
            Initialise(m_owner);
        }


        // The menu object is switched on while the item is created, then restored to its earlier
        // activeSelf state.
        bool wasActive = gameObject.activeSelf;
        if (!wasActive)
            gameObject.SetActive(true);

        // create menu item
        GameObject prefab = (data.m_prefabMenuItem != null) ? data.m_prefabMenuItem.gameObject : m_prefabDefaultItem.gameObject;
        // Starting position centres the columns on the menu: with 3 columns and spacing 10,
        // columns 0, 1 and 2 sit at x -10, 0 and +10, and row r sits at y -m_itemSpacing * r.
        // UpdateItemPositions below sets the final place.
        GameObject itemObj = Instantiate(prefab, transform.position + new Vector3(m_columnSpacing * ((GetColumn(m_items.Count)) - ((m_columns - 1) * 0.5f)), -m_itemSpacing * (GetRow(m_items.Count)), 0), Quaternion.identity);

        if (inEditor)
        {
            // HideAndDontSave keeps editor preview items out of the hierarchy view and out of the
            // saved scene.
            itemObj.hideFlags = HideFlags.HideAndDontSave;
        }

        itemObj.transform.SetParent(transform);
        ListMenuItem newItem = itemObj.GetComponent<ListMenuItem>();
        newItem.Initialise(m_owner, data, m_playerData);

        m_itemsAll.Add(newItem);

        if (!newItem.GetVisible())
        {
            newItem.gameObject.SetActive(false);
        }
        else
        {
            m_items.Add(newItem);
        }

        // The first visible, enabled item added becomes the selection; at this point it is the
        // last entry of m_items.
        if (m_selectedItem == -1 && newItem.GetVisible() && newItem.GetEnabled())
        {
            m_selectedItem = m_items.Count - 1;

            newItem.OnSelect(true);
        }

        UpdateItemPositions();

        // The enum map depends on item order, so it is rebuilt on the next enum lookup.
        m_enumToIdMap = null;
        gameObject.SetActive(wasActive);

        return newItem;
    }

    /// <summary>
    /// Unlike AddItem, this does not run Initialise, and it inserts at the same index into both
    /// m_items and m_itemsAll.
    /// </summary>
    public ListMenuItem InsertItem(int index, ListMenuItemData data)
    {
        bool wasActive = gameObject.activeSelf;
        if (!wasActive)
            gameObject.SetActive(true);

        GameObject prefab = (data.m_prefabMenuItem != null) ? data.m_prefabMenuItem.gameObject : m_prefabDefaultItem.gameObject;
        GameObject itemObj = Instantiate(prefab);
        itemObj.transform.SetParent(transform);

        ListMenuItem newItem = itemObj.GetComponent<ListMenuItem>();
        newItem.Initialise(m_owner, data, m_playerData);

        m_items.Insert(index, newItem);
        m_itemsAll.Insert(index, newItem);

        // A new enabled item becomes the selection only if none exists. Otherwise a selection at
        // or after the insert point moves up by one, so the same item stays selected: selection 3
        // with an insert at 2 becomes 4.
        if (m_selectedItem == -1 && newItem.GetEnabled())
        {
            m_selectedItem = index;
            newItem.OnSelect(true);
        }
        else if (m_selectedItem >= index)
        {
            ++m_selectedItem;
        }

        UpdateItemPositions();

        m_enumToIdMap = null;
        gameObject.SetActive(wasActive);

        return newItem;
    }

    /// <summary>
    /// Takes an m_itemsAll index. If the remembered selection is the removed item, the search below
    /// fails and the first enabled item is selected; an out-of-range index still refreshes
    /// positions and selection.
    /// </summary>
    public void RemoveItem(int index)
    {
        ListMenuItem oldSelectedItem = m_items.IsIndexValid(m_selectedItem) ? m_items[m_selectedItem] : null;
        if (m_itemsAll.IsIndexValid(index))
        {
            m_items.Remove(m_itemsAll[index]);
            Destroy(m_itemsAll[index].gameObject);
            m_itemsAll.RemoveAt(index);
        }

        UpdateItemPositions();

        m_selectedItem = m_items.FindIndex((item) => item == oldSelectedItem);
        if (m_selectedItem < 0)
        {
            SelectFirstEnabledItem();
        }

        m_enumToIdMap = null;
    }

    public float GetHeightApprox()
    {
        // Spacing times the visible item count, capped at m_maxItems: spacing 10, 7 items and
        // m_maxItems 4 give 40.
        return m_itemSpacing * (m_maxItems > 0 ? Mathf.Min(m_items.Count, m_maxItems) : m_items.Count);
    }

    public bool GetMenuActive()
    {
        return m_active;
    }

    public void SetMenuActive(bool active)
    {
        m_active = active;

        // Only items currently in m_items are told; hidden items are not.
        for (int i = 0; i < m_items.Count; i++)
        {
            m_items[i].SetMenuActive(active);
        }
    }

    public void HideIndicator()
    {
        // UpdateIndicatorPos shows it again the next time it positions a selection.
        if (m_indicator != null)
        {
            m_indicator.SetActive(false);
        }
    }

    /// <summary>
    /// Does nothing when m_items is empty or every item is disabled, leaving m_selectedItem as it
    /// was.
    /// </summary>
    public void SelectFirstEnabledItem()
    {
        for (int itemIndex = 0; itemIndex < m_items.Count; ++itemIndex)
        {
            if (m_items[itemIndex].GetEnabled())
            {
                SetSelectedItem(itemIndex);
                break;
            }
        }
    }

    /// <summary>
    /// Same rightward scan as NextColumn without moving the selection: true if an enabled item lies
    /// to the right in the selected row.
    /// </summary>
    public bool HasNextColumn()
    {
        int thisItem = m_selectedItem;
        while (thisItem + 1 < m_items.Count && GetColumn(thisItem) < (m_columns - 1))
        {
            ++thisItem;
            if (m_items[thisItem].GetEnabled())
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Leftward counterpart of HasNextColumn, matching PrevColumn's scan.
    /// </summary>
    public bool HasPrevColumn()
    {
        int thisItem = m_selectedItem;
        while (thisItem > 0 && GetColumn(thisItem) > 0)
        {
            --thisItem;
            if (m_items[thisItem].GetEnabled())
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// AddItem with inEditor skips Initialise, and m_initialised is left false, so at runtime Start
    /// or the first AddItem still builds the menu from data.
    /// </summary>
    public void BuildEditorPreview()
    {
        Clear(true);

        foreach(ListMenuItemData data in m_itemsData)
        {
            AddItem(data, true);
        }

        m_initialised = false;
    }

    private void Initialise(GameObject owner)
    {
        // Set before the loop because AddItem calls Initialise while this flag is false.
        m_initialised = true;

        m_owner = owner;

        foreach (ListMenuItemData data in m_itemsData)
        {
            AddItem(data);
        }


        if (OnInitialise != null)
        {
            OnInitialise();
        }
    }

    private void Start()
    {
        if (!m_initialised)
        {
            Initialise(m_owner);
        }


        // create arrows
        if (m_maxItems > 0 && m_prefabArrow != null)
        {
            // Arrows exist only when m_maxItems limits the rows. With spacing 10 and m_maxItems 4,
            // the up arrow sits at y +10 and the down arrow at y -50, both plus m_arrowOffset. The
            // down arrow is flipped by a negative y scale, and both start hidden until
            // UpdateItemPositions shows them.
            m_arrowUp = Instantiate(m_prefabArrow, transform.position + (Vector3)m_arrowOffset + Vector3.up * m_itemSpacing, Quaternion.identity);
            m_arrowUp.transform.SetParent(transform);
            m_arrowUp.SetActive(false);

            m_arrowDown = Instantiate(m_prefabArrow, transform.position + (Vector3)m_arrowOffset + Vector3.up * (-m_itemSpacing * (m_maxItems + 1)), Quaternion.identity);
            m_arrowDown.transform.localScale = new Vector3(1, -1, 1);
            m_arrowDown.transform.SetParent(transform);
            m_arrowDown.SetActive(false);
        }
    }

    private void Update()
    {
        // Refreshed before the early returns, so on every run it holds the previous frame's
        // m_active.
        bool lastActive = m_activeLastUpdate;
        m_activeLastUpdate = m_active;
        // Input is skipped while the menu is inactive, with no valid selection, or while the
        // selected item's GetActioning() is true.
        if (!m_active || !m_items.IsIndexValid(m_selectedItem) || m_items[m_selectedItem].GetActioning())
        {
            return;
        }

        // Ignore inputs the first update we become active
        if (!lastActive)
        {
            return;
        }

        int lastSelectedItem = m_selectedItem;        

        // Held Up/Down blocks Left/Right actions, and held Left/Right blocks Up/Down moves, so
        // diagonal input does one or the other.
        bool upDownInput = MenuInputState(eInputButton.Up, m_playerData) || MenuInputState(eInputButton.Down, m_playerData);
        bool leftRightInput = MenuInputState(eInputButton.Left, m_playerData) || MenuInputState(eInputButton.Right, m_playerData);
        PlayerInput playerInput = null;

        eInputButton eMenuInput = eInputButton.None;
        // For a local player with its own input, only that player's buttons count, and Left/Right
        // act on the item only in a single-column menu, since in a grid they move the selection.
        // Otherwise SystemInput is asked and fills playerInput.
        if (m_playerData != null && m_playerData.GetLocal() && m_playerData.GetInput() != null)
        {
            if (MenuInputDown(eInputButton.MenuOk, m_playerData))
            {
                eMenuInput = eInputButton.MenuOk;
            }
            else if (m_columns == 1 && MenuInputDown(eInputButton.Left, m_playerData) && !upDownInput)
            {
                eMenuInput = eInputButton.Left;
            }
            else if (m_columns == 1 && MenuInputDown(eInputButton.Right, m_playerData) && !upDownInput)
            {
                eMenuInput = eInputButton.Right;
            }
            playerInput = m_playerData.GetInput();
        }
        else
        {
            if (MenuInputDown(eInputButton.MenuOk, out playerInput))
            {
                eMenuInput = eInputButton.MenuOk;
            }
            else if (MenuInputDown(eInputButton.Left, out playerInput) && !upDownInput)
            {
                eMenuInput = eInputButton.Left;
            }
            else if (MenuInputDown(eInputButton.Right, out playerInput) && !upDownInput)
            {
                eMenuInput = eInputButton.Right;
            }
        }

        bool itemActiond = false;
        // If the item handles Left or Right, the navigation below is skipped this frame.
        if (eMenuInput != eInputButton.None && m_items.IsIndexValid(m_selectedItem))
        {
            itemActiond = m_items[m_selectedItem].OnAction(playerInput, eMenuInput);
            if (itemActiond && OnAction != null)
            {
                OnAction();
            }
        }


        // Back is handled only when no item acted. A visible back item is selected and actioned as
        // if OK were pressed. A hidden one, present only in m_itemsAll, is not selected; its
        // data's m_message is sent to m_owner, or up the hierarchy when there is no owner.
        if (!itemActiond && !string.IsNullOrEmpty(m_backItemName) && MenuInputDown(eInputButton.MenuBack, m_playerData))
        {
            int backItemId = m_items.FindIndex(item => item.GetName() == m_backItemName);
            if (backItemId >= 0)
            {
                m_items[lastSelectedItem].OnDeselect();

                m_items[m_selectedItem].OnSelect(false);

                lastSelectedItem = m_selectedItem;
                m_selectedItem = backItemId;
                if (m_selectedItem != lastSelectedItem)
                {
                    m_items[lastSelectedItem].OnDeselect();
                }
                m_items[m_selectedItem].OnSelect(true);

                itemActiond = m_items[m_selectedItem].OnAction(playerInput, eInputButton.MenuOk);
            }
            else
            {
                backItemId = m_itemsAll.FindIndex(item => item.GetName() == m_backItemName);
                if (backItemId >= 0)
                {
                    if (m_owner != null)
                        m_owner.SendMessage(m_itemsAll[backItemId].GetData().m_message);
                    else
                        SendMessageUpwards(m_itemsAll[backItemId].GetData().m_message);
                }
            }
        }

        // The row and column helpers change m_selectedItem and return true on a move;
        // lastSelectedItem is then deselected and the new item selected. In a single column, Left
        // and Right never move, because every item is in column 0.
        if (!itemActiond)
        {
            if (MenuInputDown(eInputButton.Up, m_playerData) && !leftRightInput)
            {
                if (PrevRow())
                {
                    m_items[lastSelectedItem].OnDeselect();

                    m_items[m_selectedItem].OnSelect(false);
                }
            }
            else if (MenuInputDown(eInputButton.Down, m_playerData) && !leftRightInput)
            {
                if (NextRow())
                {
                    m_items[lastSelectedItem].OnDeselect();

                    m_items[m_selectedItem].OnSelect(false);
                }
            }
            else if (MenuInputDown(eInputButton.Left, m_playerData))
            {
                if (PrevColumn())
                {
                    m_items[lastSelectedItem].OnDeselect();

                    m_items[m_selectedItem].OnSelect(false);
                }
            }
            else if (MenuInputDown(eInputButton.Right, m_playerData))
            {
                if (NextColumn())
                {
                    m_items[lastSelectedItem].OnDeselect();

                    m_items[m_selectedItem].OnSelect(false);
                }
            }
        }

        // With m_maxItems of 2 or more, one row of margin is kept above and below the selection
        // where possible. Example: one column, 10 items, m_maxItems 4, selection on row 4: the
        // offset climbs while 5 >= 4 + offset and ends at 2, showing rows 2 to 5. The second
        // condition keeps the window from passing the last row.
        if (m_maxItems > 0 && GetRow(m_items.Count) >= m_maxItems)
        {
            int scrollOffset = m_scrollOffset;

            // A one-row window just keeps the selected row inside it.
            if (m_maxItems < 2)
            {
                while (GetSelectedRow() < m_scrollOffset && m_scrollOffset > 0)
                {
                    m_scrollOffset--;
                }
                while (GetSelectedRow() >= m_maxItems + m_scrollOffset && m_scrollOffset + m_maxItems <= GetRow(m_items.Count - 1))
                {
                    m_scrollOffset++;
                }
            }
            else
            {
                while (GetSelectedRow() - 1 < m_scrollOffset && m_scrollOffset > 0)
                {
                    m_scrollOffset--;
                }
                while (GetSelectedRow() + 1 >= m_maxItems + m_scrollOffset && m_scrollOffset + m_maxItems <= GetRow(m_items.Count - 1))
                {
                    m_scrollOffset++;
                }
            }

            // Positions are recomputed only when the offset moved.
            if (scrollOffset != m_scrollOffset)
            {
                UpdateItemPositions();
            }
        }

        UpdateIndicatorPos();
    }

    /// <summary>
    /// Items above or below the window are deactivated and raise the matching arrow flag. The rest
    /// are laid out by shownItemCount, not by their own index, so the first row inside the window
    /// lands at the menu origin, plus each item's GetOffset(). With m_maxItems 0 every item is
    /// shown.
    /// </summary>
    private void UpdateItemPositions()
    {
        bool scrollUp = false;
        bool scrollDown = false;

        int shownItemCount = 0;
        for (int i = 0; i < m_items.Count; ++i)
        {
            ListMenuItem item = m_items[i];

            if (m_maxItems > 0 && GetRow(i) < m_scrollOffset)
            {
                scrollUp = true;
                item.gameObject.SetActive(false);
            }
            else if (m_maxItems > 0 && GetRow(i) >= m_maxItems + m_scrollOffset)
            {
                scrollDown = true;
                item.gameObject.SetActive(false);
            }
            else
            {
                item.gameObject.SetActive(true);
                item.transform.position = transform.position + new Vector3(m_columnSpacing * (GetColumn(shownItemCount) - ((m_columns - 1) * 0.5f)), (GetRow(shownItemCount)) * -(m_itemSpacing), 0) + item.GetOffset();
                ++shownItemCount;
            }
        }


        if (m_arrowUp != null)
        {
            m_arrowUp.SetActive(scrollUp);
        }
        if (m_arrowDown != null)
        {
            m_arrowDown.SetActive(scrollDown);
        }
    }

    /// <summary>
    /// The indicator is created on first use and reused afterwards, placed 1.1 units along -z from
    /// the selected item, parented to the menu and given a scale of one. Nothing happens without an
    /// indicator prefab or a valid selection.
    /// </summary>
    private void UpdateIndicatorPos()
    {
        if (m_prefabIndicator != null && m_items.IsIndexValid(m_selectedItem))
        {
            Vector3 pos = m_items[m_selectedItem].transform.position;
            pos.z -= 1.1f;
            if (m_indicator == null)
            {
                m_indicator = Instantiate(m_prefabIndicator, pos, Quaternion.identity);
            }
            else
            {
                m_indicator.SetActive(true);
                m_indicator.transform.position = pos;
            }
            m_indicator.transform.SetParent(transform);
            m_indicator.transform.localScale = Vector3.one;
        }
    }

    private int GetSelectedRow()
    {
        return m_selectedItem / m_columns;
    }

    private int GetSelectedColumn()
    {
        return m_selectedItem % m_columns;
    }

    /// <summary>
    /// Row and column of an m_items index, as the grid is filled row by row.
    /// </summary>
    private int GetRow(int item)
    {
        return item / m_columns;
    }

    private int GetColumn(int item)
    {
        return item % m_columns;
    }

    /// <summary>
    /// Steps straight down one row at a time, skipping disabled items. When the next row is
    /// shorter, it falls back to the last enabled item after the selection: with 3 columns and 5
    /// items, selection 2 cannot step to 5, so the fallback scans 4, then 3.
    /// </summary>
    private bool NextRow()
    {
        int itemToSelect = m_selectedItem;
        // move down each line
        while (itemToSelect + m_columns < m_items.Count)
        {
            itemToSelect += m_columns;
            if (m_items[itemToSelect].GetEnabled())
            {
                m_selectedItem = itemToSelect;
                return true;
            }
        }
        // if nothing was found, take the last enabled item after the current selection
        if (m_columns > 1 && GetSelectedRow() < GetRow(m_items.Count - 1))
        {
            for (int i = m_items.Count - 1; i >= 0 && i > m_selectedItem; i--)
            {
                if (m_items[i].GetEnabled())
                {
                    m_selectedItem = i;
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Steps straight up, skipping disabled items; the fallback scans back from the last item of
    /// the row above. With 3 columns and selection 4, it starts at 4 - 1 - 1 = 2.
    /// </summary>
    private bool PrevRow()
    {
        int itemToSelect = m_selectedItem;
        // move up each line
        while (itemToSelect - m_columns >= 0)
        {
            itemToSelect -= m_columns;
            if (m_items[itemToSelect].GetEnabled())
            {
                m_selectedItem = itemToSelect;
                return true;
            }
        }

        // if we haven't found anything, find the last enabled item before this line
        if (m_columns > 1 && GetSelectedRow() > 0)
        {
            for (int i = m_selectedItem - GetColumn(m_selectedItem) - 1; i >= 0; i--)
            {
                if (m_items[i].GetEnabled())
                {
                    m_selectedItem = i;
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Stops at the end of the row or of the list, so it never wraps into the next row; PrevColumn
    /// mirrors this leftwards.
    /// </summary>
    private bool NextColumn()
    {
        int itemToSelect = m_selectedItem;
        // move right through each column in the current row
        while (itemToSelect + 1 < m_items.Count && GetColumn(itemToSelect) < (m_columns - 1))
        {
            ++itemToSelect;
            if (m_items[itemToSelect].GetEnabled())
            {
                m_selectedItem = itemToSelect;
                return true;
            }
        }

        return false;
    }

    private bool PrevColumn()
    {
        int itemToSelect = m_selectedItem;
        // move left through each column in the current row
        while (itemToSelect > 0 && GetColumn(itemToSelect) > 0)
        {
            --itemToSelect;
            if (m_items[itemToSelect].GetEnabled())
            {
                m_selectedItem = itemToSelect;
                return true;
            }
        }

        return false;
    }

    protected bool MenuInputDown(eInputButton input, out PlayerInput playerInput)
    {
        return SystemInput.GetMenuInputDown(input, out playerInput);
    }

    /// <summary>
    /// Uses the player's own action (WasPressed) when that player has input, otherwise SystemInput;
    /// MenuInputState below makes the same choice but reads the held state.
    /// </summary>
    protected bool MenuInputDown(eInputButton input, PlayerData playerData = null)
    {
        return (playerData == null || playerData.GetInput() == null) ? SystemInput.GetMenuInputDown(input) : playerData.GetInput().GetPlayerAction(input).WasPressed;
    }

    protected bool MenuInputState(eInputButton input, PlayerData playerData = null)
    {
        return (playerData == null || playerData.GetInput() == null) ? SystemInput.GetMenuInputState(input) : playerData.GetInput().GetPlayerAction(input).IsPressed;
    }

    /// <summary>
    /// Matches each enum member name against item names; the cast to int[] needs an int-based enum.
    /// m_enumToIdMap is indexed by enum value and sized by the last value; m_idToEnumMap is sized
    /// by the items, or by the data entries before any item exists. Example: enum Play=0,
    /// Options=1, Quit=2 with items Quit, Play gives m_enumToIdMap [1, -1, 0] and m_idToEnumMap [2,
    /// 0].
    /// </summary>
    private void InitEnumMap<tEnum>() where tEnum : struct, IConvertible
    {
        int[] allValues = ((int[])Enum.GetValues(typeof(tEnum)));
        string[] allNames = (Enum.GetNames(typeof(tEnum)));

        int lastValue = allValues[allValues.Length - 1];

        m_enumToIdMap = new int[lastValue + 1];
        if (m_itemsAll.Count == 0 && m_itemsData.Count > 0)
        {
            m_idToEnumMap = new int[m_itemsData.Count];
        }
        else
        {
            m_idToEnumMap = new int[m_itemsAll.Count];
        }
        Array.Fill(m_idToEnumMap, -1);

        for (int i = 0; i < allValues.Length; i++)
        {
            int itemId = GetItemId(allNames[i]);
            if (itemId == -1)
            {
                m_enumToIdMap[allValues[i]] = -1;
            }
            else
            {
                m_idToEnumMap[itemId] = allValues[i];
                m_enumToIdMap[allValues[i]] = itemId;
            }
        }
    }

    /// <summary>
    /// Builds the map on first use after any change; values outside the map give -1.
    /// </summary>
    private int GetItemId<tEnum>(tEnum enumState) where tEnum : struct, IConvertible
    {
        if (m_enumToIdMap == null)
        {
            InitEnumMap<tEnum>();
            if (m_enumToIdMap == null)
            {
                return -1;
            }
        }

        int enumVal = Convert.ToInt32(enumState);
        if (m_enumToIdMap.IsIndexValid(enumVal))
        {
            return m_enumToIdMap[enumVal];
        }
        return -1;
    }

    /// <summary>
    /// Before any item exists, names are looked up in m_itemsData so the id-based setters can edit
    /// data; afterwards the created items are searched. Returns -1 when no name matches.
    /// </summary>
    private int GetItemId(string name)
    {
        if (m_itemsAll.Count == 0 && m_itemsData.Count > 0)
        {
            return m_itemsData.FindIndex(item => item.m_name == name);
        }
        return m_itemsAll.FindIndex(item => item.GetName() == name);
    }
}

/// <summary>
/// Serialized definition of one item, passed to its Initialise. m_prefabMenuItem overrides the
/// menu's default prefab, and m_message is what Update sends when the Back item is hidden.
/// </summary>
[Serializable]
public class ListMenuItemData
{
    public ListMenu.eActionInput m_inputType = ListMenu.eActionInput.OkOnly;

    public ListMenuItem m_prefabMenuItem = null;
    public string m_name = string.Empty;
    public string m_text = string.Empty;
    public string m_description = string.Empty;
    public bool m_visible = true;
    public bool m_enabled = true;
    public string m_message = string.Empty;
}
