/*
 * Connects the Steam lobby flow to the Mirror network manager on the same object. Hosting creates
 * a friends-only lobby; once it exists, the host starts a Mirror host and stores its Steam ID
 * under HostAddress in the lobby data. Accepting an invite joins that lobby. On entering, the UI
 * switches to the ready state, and unless this process already runs the server, the client uses
 * HostAddress as its network address and starts a client.
 */
using Mirror;
using Steamworks;
using UnityEngine;
using TMPro;
public class SteamLobby  : MonoBehaviour
{
    protected Callback<LobbyCreated_t> LobbyCreated;
    protected Callback<GameLobbyJoinRequested_t> JoinRequest;
    protected Callback<LobbyEnter_t> LobbyEntered;
    public static CSteamID LobbyId { get; private set; }
    public ulong CurrentLobbyID;
    private const string HostAddressKey = "HostAddress";
    NetworkManagerDM manager;

    public GameObject HostButton;
    public GameObject ReadyButton;
    public TextMeshProUGUI LobbyNameText;
    public void Start()
    {
        // Without Steam running, no callbacks are registered, so no lobby events are handled.
        if(!SteamManager.Initialized)
        {
            Debug.LogError("OPEN STEAM YOU MOTHERFUCKER");
            return;
        }
        manager = GetComponent<NetworkManagerDM>();
        LobbyCreated = Callback<LobbyCreated_t>.Create(OnLobbyCreated);
        JoinRequest = Callback<GameLobbyJoinRequested_t>.Create(OnJoinRequest);
        LobbyEntered = Callback<LobbyEnter_t>.Create(OnLobbyEntered);
    }
    public void HostLobby()
    {
        // Lobby size follows the network manager's maxConnections.
        SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypeFriendsOnly, manager.maxConnections);
    }

    private void OnLobbyCreated(LobbyCreated_t callback)
    {
        if(callback.m_eResult != EResult.k_EResultOK) { return; }
        Debug.Log("Lobby Created Successfully");

        LobbyId = new CSteamID(callback.m_ulSteamIDLobby);
        manager.StartHost();

        SteamMatchmaking.SetLobbyData(LobbyId, HostAddressKey, SteamUser.GetSteamID().ToString());
        SteamMatchmaking.SetLobbyData(LobbyId, "name", SteamFriends.GetPersonaName().ToString() + "'s Lobby");
    }

    private void OnJoinRequest(GameLobbyJoinRequested_t callback)
    {
        Debug.Log("Request to Join Lobby");
        SteamMatchmaking.JoinLobby(callback.m_steamIDLobby);
    }
    private void OnLobbyEntered(LobbyEnter_t callback)
    {
        HostButton.SetActive(false);
        ReadyButton.SetActive(true);
        CurrentLobbyID = callback.m_ulSteamIDLobby;
        LobbyNameText.gameObject.SetActive(true);
        LobbyNameText.text = SteamMatchmaking.GetLobbyData(new CSteamID(callback.m_ulSteamIDLobby), "name");

        // When this process is hosting, its server is already running, so only the UI is updated.
        if(NetworkServer.active) { return; }

        LobbyId = new CSteamID(callback.m_ulSteamIDLobby);
        manager.networkAddress = SteamMatchmaking.GetLobbyData(LobbyId, HostAddressKey);
        manager.StartClient();
    }
}
