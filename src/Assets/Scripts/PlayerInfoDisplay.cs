/*
 * Lobby nameplate for one player. It registers with NamePlateManager for its lifetime, shows the
 * Steam name and avatar for its synced Steam id, and carries a synced ready flag. A ready change
 * requested by any client runs as a server command; its hook shows the tick, mirrors it to clients
 * by RPC and asks NamePlateManager whether everyone is ready.
 */
using UnityEngine;
using Mirror;
using TMPro;
using Steamworks;
using UnityEngine.UI;

public class PlayerInfoDisplay : NetworkBehaviour
{
    public static PlayerInfoDisplay self;
    [SyncVar(hook = nameof(HandleSteamIdUpdated))]
    private ulong steamId;

    [SerializeField] private RawImage profileImage = null;
    [SerializeField] private TextMeshProUGUI displayNameText = null;
    [SerializeField] private GameObject readyRenderer = null;

    protected Callback<AvatarImageLoaded_t> avatarImageLoaded;
    [SyncVar(hook = nameof(HandleReadyStateUpdated))]
    public bool ready;

    void Awake()
    {
        NamePlateManager.nameplates.Add(this);
    }

    void OnDestroy()
    {
        NamePlateManager.nameplates.Remove(this);
    }
    
    public void SetSteamId(ulong steamId)
    {
        this.steamId = steamId;
    }

    [Command(requiresAuthority = false)]
    public void ChangeReadyState(bool ready)
    {
        this.ready = ready;
    }

    public override void OnStartClient()
    {
        // Avatars that are not yet cached arrive later through this Steam callback.
        avatarImageLoaded = Callback<AvatarImageLoaded_t>.Create(OnAvatarImageLoaded);
    }

    private void HandleSteamIdUpdated(ulong oldSteamId, ulong newSteamId)
    {
        var cSteamId = new CSteamID(newSteamId);

        displayNameText.text = SteamFriends.GetFriendPersonaName(cSteamId);

        int imageId = SteamFriends.GetLargeFriendAvatar(cSteamId);
        // -1 means the avatar is not loaded yet; OnAvatarImageLoaded sets it once it arrives.
        if(imageId == -1)
            return;

        profileImage.texture = GetSteamImageAsTexture(imageId);
    }

    private void OnAvatarImageLoaded(AvatarImageLoaded_t callback)
    {
        // The callback fires for any user's avatar, so only this plate's id is used.
        if(callback.m_steamID.m_SteamID != steamId)
            return;
        profileImage.texture = GetSteamImageAsTexture(callback.m_iImage);
    }

    private Texture2D GetSteamImageAsTexture(int iImage)
    {
        Texture2D texture = null;

        if(SteamUtils.GetImageSize(iImage, out uint width, out uint height))
        {
            // Four bytes per pixel in RGBA: a 64 by 64 avatar needs 16384 bytes.
            byte[] image = new byte[width * height * 4];
            if(SteamUtils.GetImageRGBA(iImage, image, (int)(width * height * 4)))
            {
                texture = new Texture2D((int)width, (int)height, TextureFormat.RGBA32, false, true);
                texture.LoadRawTextureData(image);
                texture.Apply();
            }
        }
        return texture;
    }

    /// <summary>
    /// The Server attribute lets this body run only on the server, so clients get the state from
    /// the RPC below.
    /// </summary>
    [Server]
    private void HandleReadyStateUpdated(bool oldReady, bool newReady)
    {
        this.ready = newReady;
        readyRenderer.SetActive(newReady);
        rpc_HandleReadyStateUpdated(newReady);
        NamePlateManager.CheckReady();
    }
    
    [ClientRpc]
    private void rpc_HandleReadyStateUpdated(bool newReady)
    {
        this.ready = newReady;
        readyRenderer.SetActive(newReady); //mirrorreauthority to per client prelobby handling
    }
}
