/*
 * One lobby row that shows a player's name, team and ready state by colouring its background and
 * arrows and sliding sideways toward its team. A row with no player data is the join prompt.
 * MenuJoin calls SetPlayerData after creating a row and then Ready, Unready, SelectTeam or Remove
 * as input arrives; each change goes through UpdateVisuals, which recomputes the whole look from
 * the player data. Update copies the player's name every frame so renames appear.
 */
using UnityEngine;

public class MenuJoinPlayer : MonoBehaviour
{
    [SerializeField]
    private QuestText m_text;
    [SerializeField]
    private SpriteRenderer m_imgBG;
    [SerializeField]
    private SpriteRenderer m_imgArrowL;
    [SerializeField]
    private SpriteRenderer m_imgArrowR;
    [SerializeField]
    private float m_xOffset;

    private PlayerData m_playerData;

    [SerializeField]
    private Color m_colorPressKey = Color.white;
    [SerializeField]
    private Color m_colorSelectNone = Color.white;
    [SerializeField]
    private Color m_colorSelectA = Color.white;
    [SerializeField]
    private Color m_colorSelectB = Color.white;
    [SerializeField]
    private Color m_colorReadyA = Color.white;
    [SerializeField]
    private Color m_colorReadyB = Color.white;
    [SerializeField]
    private Color m_colorPressKeyTxt = Color.white;
    [SerializeField]
    private Color m_colorDefaultTxt = Color.white;

    /// <summary>
    /// With both network fields at their defaults, a row without player data draws as the join
    /// prompt.
    /// </summary>
    private int m_networkId = -1;
    private string m_networkFriendId = string.Empty;

    public void SetPlayerData(PlayerData data)
    {
        m_playerData = data;
        if(data != null)
        { 
            m_text.text = data.GetName();
        }

        UpdateVisuals();
    }
    public PlayerData GetPlayerData()
    {
        return m_playerData;
    }

    public void Remove()
    {
        Destroy(gameObject);
    }

    /// <summary>
    /// Ready, Unready and SelectTeam need player data; the join prompt row has none.
    /// </summary>
    public void Ready()
    {
        m_playerData.SetReady(true);
        UpdateVisuals();
    }

    public void Unready()
    {
        m_playerData.SetReady(false);
        UpdateVisuals();
    }

    public void SelectTeam(int team)
    {        
        m_playerData.AssignTeam(team);
        UpdateVisuals();
    }

    private void UpdateVisuals()
    {
        // The defaults describe an unassigned, centred row.
        Color col = m_colorSelectNone;
        Color colTxt = m_colorDefaultTxt;
        float xOffset = 0.0f;
        int team = -1;
        if (m_playerData != null)
        {
            bool isReady = m_playerData.GetReady();
            team = m_playerData.GetTeam();
            if (isReady)
            {
                // Any team other than 0 uses the B ready colour.
                col = (team == 0) ? (m_colorReadyA) : (m_colorReadyB);

                m_imgArrowL.gameObject.SetActive(false);
                m_imgArrowR.gameObject.SetActive(false);
            }
            else
            {
                if (team == 0)
                {
                    col = m_colorSelectA;
                }
                else if (team == 1)
                {
                    col = m_colorSelectB;
                }
                m_imgArrowL.color = col;
                m_imgArrowR.color = col;

                // The arrow pointing off the current side is hidden: team 0 hides left, team 1
                // hides right, and no team shows both.
                m_imgArrowL.gameObject.SetActive(team != 0);
                m_imgArrowR.gameObject.SetActive(team != 1);
            }

            // Example: with m_xOffset 2, team 0 puts the row at x -2, team 1 at 2, and no team at
            // 0.
            if (team == 0)
            {
                xOffset = -m_xOffset;
            }
            else if (team == 1)
            {
                xOffset = m_xOffset;
            }
        }
        else if (m_networkId >= 0 || !string.IsNullOrEmpty(m_networkFriendId))
        {
            // A network-linked row without player data shows no arrows and keeps the default
            // colours.
            m_imgArrowL.gameObject.SetActive(false);
            m_imgArrowR.gameObject.SetActive(false);
        }
        else
        {
            col = m_colorPressKey;
            colTxt = m_colorPressKeyTxt;
            m_text.text = "Press jump to join";

            m_imgArrowL.gameObject.SetActive(false);
            m_imgArrowR.gameObject.SetActive(false);
        }
        m_imgBG.color = col;
        m_text.color = colTxt;

        // Applied in every case, so clearing the team recentres the row.
        transform.localPosition = transform.localPosition.WithX(xOffset);
    }

    void Start()
    {
        // Covers rows whose data was never set, such as the join prompt.
        UpdateVisuals();
    }

    void OnDestroy()
    {
    }

    
    void Update()
    {
        if(m_playerData != null)
        {
            m_text.text = m_playerData.GetName();
        }
    }


}
