// Stand-in for Photon PUN's PhotonView: here every view belongs to the local player.
namespace Photon.Pun
{
    public class PhotonView : UnityEngine.MonoBehaviour
    {
        public bool IsMine { get; set; } = true;
    }
}
