/*
 * Runs the local join lobby: players join by button press, pick a team with left/right, confirm
 * with OK, and the match starts once every player in the player system is ready. m_menuPlayers
 * holds one MenuJoinPlayer per player plus a placeholder item with no player data that prompts for
 * joining. Each frame Update either handles join input or only syncs the list, then recomputes
 * m_readyState in UpdateReady, writes the status text and starts the match once the state reaches
 * Ready. m_readyState is ordered, and the code compares it with < and >= to decide which stages
 * still run.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using InControl;

public class MenuJoin : MonoBehaviour
{
    [SerializeField]
    private Transform m_playerContainer;
    [SerializeField]
    private QuestText m_txtStatus;
    [SerializeField]
    private MenuJoinPlayer m_prefabPlayer;

    public System.Action CallbackOnBack;
    
    /// <summary>
    /// Seconds all players must stay ready before the match starts.
    /// </summary>
    private static readonly float READY_WAIT = 0.8f;

    private float m_readyTime;
    private bool m_localReady;

    private List<MenuJoinPlayer> m_menuPlayers = new List<MenuJoinPlayer>();

    /// <summary>
    /// Starts at NoLocalPlayers, the lowest value, so the first Update handles joining.
    /// </summary>
    private eReadyState m_readyState;
    private MenuJoinPlayer m_itemJumpToJoin;

    private enum eReadyState
    {
        NoLocalPlayers = 0,
        LocalNotReady,
        TeamsUnbalanced,
        ReadyTimer,
        Ready,
    }

    public void ShowLobby()
    {
        // The list is rebuilt from scratch before showing, so items from an earlier visit are
        // gone.
        Reset();        
        gameObject.SetActive(true);
    }

    private void Reset()
    {
        foreach(MenuJoinPlayer player in m_menuPlayers)
        {
            // Destroy takes effect at the end of the frame; the list is cleared now so the dying
            // items are not touched again.
            Destroy(player.gameObject);
        }

        m_menuPlayers.Clear();

        // The first item gets no player data, which makes MenuJoinPlayer draw it as the join
        // prompt.
        GameObject itemJumpToJoin = Instantiate(m_prefabPlayer.gameObject, m_playerContainer);
        m_itemJumpToJoin = itemJumpToJoin.GetComponent<MenuJoinPlayer>();

        m_menuPlayers.Add(m_itemJumpToJoin);
    }

    private void Start()
    {
        Reset();
    }

    private void Update()
    {
        // Joining and team changes are accepted only before the countdown; during it the list is
        // still kept in step with the player system.
        if (m_readyState < eReadyState.ReadyTimer)
        {
            UpdateJoin();
        }
        else
        {
            // update list even though we can't join
            UpdatePlayerList();
        }

        if (m_readyState <= eReadyState.ReadyTimer)
        {
            // Once the state is Ready it is no longer recomputed; StartMatch then disables this
            // component so Update stops.
            UpdateReady();
        }

        string statusText = string.Empty;
        switch (m_readyState)
        {
            case eReadyState.NoLocalPlayers:
                statusText = "Press JUMP to join";
                break;

            case eReadyState.LocalNotReady:
            case eReadyState.TeamsUnbalanced:
                statusText = "Choose your teams";
                break;

            case eReadyState.ReadyTimer:
            case eReadyState.Ready:
                statusText = "Ready...";
                break;
        }

        m_txtStatus.text = statusText;

        // hide jump to join
        bool hideJumpToJoin = m_readyState >= eReadyState.ReadyTimer;
        // The join prompt is hidden from the countdown on, because nobody can join then.
        m_itemJumpToJoin.gameObject.SetActive(!hideJumpToJoin);

        if (m_readyState == eReadyState.Ready)
        {
            StartMatch();
        }
    }

    private void UpdateJoin()
    {
        // The player system assigns devices whose button was pressed before the list adds items
        // for them.
        Systems.Players.UpdateAssignPlayersOnButtonPress();

        UpdatePlayerList();
      
        PlayerInput playerInput;
        if (SystemInput.GetMenuInputDown(eInputButton.MenuBack, out playerInput))
        {
            // Back leaves the lobby when nobody has joined, or when the primary keyboard pressed
            // it without having joined; otherwise back is handled per player below.
            if (Systems.Players.GetNumPlayers() == 0 || (playerInput.GetDeviceId() == eInputDevice.KeyboardPrimary &&
                Systems.Players.GetPlayer(eInputDevice.KeyboardPrimary) == null))
            {
                ExitJoinMenu();
                return;
            }
        }

        // scroll through local player options
        foreach (MenuJoinPlayer player in m_menuPlayers)
        {
            PlayerData playerData = player.GetPlayerData();
            // Only local players are driven here; the placeholder and remote players are skipped.
            if (playerData == null || !playerData.GetLocal())
            {
                continue;
            }

            if (playerData.GetReady())
            {
                // Back on a ready player only unreadies it; a second back then removes it.
                if (playerData.GetInput().MenuBack.WasPressed)
                {
                    playerData.SetReady(false);
                    player.Unready();
                }
            }
            else
            {
                int combinedInputTeam = -1;

                if (playerData.GetInput().MenuBack.WasPressed)
                {
                    // Unassigning first means UpdatePlayerList will not recreate the item on the
                    // next frame.
                    Systems.Players.UnassignPlayer(playerData);
                    player.Remove();
                }
                else if (playerData.GetTeam() >= 0 && playerData.GetInput().MenuOk.WasPressed)
                {
                    // OK readies only a player who has a team, so teamless players cannot ready.
                    player.Ready();
                }
                else if (combinedInputTeam < 0)
                {
                    // Left and right step between team 0, no team (-1) and team 1: from no team
                    // Left picks 0 and Right picks 1, while from team 0 Right and from team 1 Left
                    // return to no team.
                    if (playerData.GetTeam() < 0 && playerData.GetInput().Left.WasPressed)
                    {
                        player.SelectTeam(0);
                    }
                    else if(playerData.GetTeam() < 0 && playerData.GetInput().Right.WasPressed)
                    {
                        player.SelectTeam(1);
                    }
                    else if (playerData.GetTeam() == 0 && playerData.GetInput().Right.WasPressed)
                    {
                        player.SelectTeam(-1);
                    }
                    else if (playerData.GetTeam() == 1 && playerData.GetInput().Left.WasPressed)
                    {
                        player.SelectTeam(-1);
                    }
                }
                else if(combinedInputTeam != playerData.GetTeam())
                {
                    player.SelectTeam(combinedInputTeam);
                }
            }
        }

        // remove objs that have been destroyed
        m_menuPlayers.RemoveAll(item => item == null);
    }

    private void UpdatePlayerList()
    {
        // Destroyed items compare equal to null in Unity, so this drops items whose Destroy has
        // completed.
        m_menuPlayers.RemoveAll(item => item == null);

        // check if new players in lobby
        List<PlayerData> players = Systems.Players.GetPlayers();
        // Any player in the player system without an item gets one; the lookup compares player
        // data by reference.
        foreach (PlayerData player in players)
        {
            // does player exist?
            if (m_menuPlayers.Exists(item => item.GetPlayerData() == player))
            {
                continue;
            }

            AddPlayerItem(player);
        }

        // check if list items are in lobby, destroy otherwise
        for (int listIndex = m_menuPlayers.Count - 1; listIndex >= 0; --listIndex)
        {
            bool destroy = false;
            MenuJoinPlayer player = m_menuPlayers[listIndex];

            // Items whose player is no longer assigned are destroyed; the placeholder has no data
            // and is kept.
            if(player.GetPlayerData() != null && 
                !player.GetPlayerData().GetAssigned())
            {
                destroy = true;
            }

            if (destroy)
            {
                player.Remove();
                m_menuPlayers.RemoveAt(listIndex);
            }
        }
    }

    private void AddPlayerItem(PlayerData playerData)
    {
        // insert after local players
        int insertIndex = m_menuPlayers.FindIndex(item => item.GetPlayerData() == null || !item.GetPlayerData().GetLocal());
        // FindIndex gives -1 when every item is a local player, and the new item then goes to the
        // front. Example: for [local A, placeholder] the first non-local item is at 1, so the new
        // item lands between A and the placeholder.
        if (insertIndex < 0)
        {
            insertIndex = 0;
        }



        MenuJoinPlayer player = CreatePlayerItem(insertIndex);
        player.SetPlayerData(playerData);
    }

    private MenuJoinPlayer CreatePlayerItem(int insertAt)
    {
        GameObject itemObj = Instantiate(m_prefabPlayer.gameObject, m_playerContainer);
        MenuJoinPlayer player = itemObj.GetComponent<MenuJoinPlayer>();

        m_menuPlayers.Insert(insertAt, player);
        // Keeps the child order under the container in step with the list order, so the display
        // follows it.
        itemObj.transform.SetSiblingIndex(insertAt);

        return player;
    }

    private void ExitJoinMenu()
    {
		// Does nothing if no handler is set.
		if (CallbackOnBack != null)
		{
			CallbackOnBack();
		}
    }



    private void UpdateReady()
    {
        bool readyAll = true;
        int numReady = 0;
        int numPlayers = 0;
        bool team0 = false;
        bool team1 = false;
        // Counts every player in the player system, local or not.
        foreach (PlayerData player in Systems.Players.GetPlayers())
        {
            if (player.GetReady())
            {
                numReady++;
            }
            else
            {
                readyAll = false;
            }

            if (player.GetReady())
            {
                numPlayers++;
            }

            if (player.GetTeam() == 0) team0 = true;
            if (player.GetTeam() == 1) team1 = true;
        }

        if (numReady == 0)
        {
            // An empty player set never counts as all ready.
            readyAll = false;
        }

        m_localReady = readyAll;

        if (Systems.Players.GetNumPlayers() == 0)
        {
            m_readyState = eReadyState.NoLocalPlayers;
        }
        else if (!m_localReady)
        {
            m_readyState = eReadyState.LocalNotReady;
        }
        else if (m_readyTime < READY_WAIT)
        {
            // The timer grows by frame time while everyone stays ready; at 0.016 s per frame it
            // passes 0.8 after 50 frames, and the next call moves to Ready.
            m_readyTime += Time.deltaTime;
            m_readyState = eReadyState.ReadyTimer;
        }
        else
        {
            m_readyState = eReadyState.Ready;
        }

        if (m_readyState < eReadyState.ReadyTimer)
        {
            // Any drop below the countdown, such as someone unreadying, restarts the wait from
            // zero.
            m_readyTime = 0.0f;
        }
    }

    private void StartMatch()
    {
        // Disabling stops Update, so StartMatch is not called again during the transition.
        enabled = false;
        MenuTransition.StartTransitionOut(
            () =>
            {
                // The new game starts only after the out-transition finishes.
                Systems.Main.StartNewGame();
            });
    }
}
