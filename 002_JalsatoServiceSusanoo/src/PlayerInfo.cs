/*
 * Draws the stored player id and client id as one bold 15-point label at the bottom-left of the
 * screen on every GUI pass; the two setters only store values that the next OnGUI call reads.
 */
using UnityEngine;

public class PlayerInfo : MonoBehaviour
{
    private const int TEXT_HEIGHT = 20;
    private const int TEXT_WIDTH  = 200;
    ulong playerId;
    string clientId;

    public void SetPlayerId(ulong value)
    {
        playerId = value;
    }
    public void SetClientId(string value)
    {
        clientId = value;
    }

    void OnGUI()
    {
        int height = Screen.height;
        
        // Unity GUI coordinates grow downward, so Screen.height minus 20 places the 200-by-20
        // label flush against the bottom edge.
        Rect rect = new Rect(0, height - TEXT_HEIGHT, TEXT_WIDTH, TEXT_HEIGHT);
        GUIStyle style = new GUIStyle();
        style.fontSize  = 15;
        style.fontStyle = FontStyle.Bold;
        GUI.Label(rect, " id: " + playerId.ToString() + " version: " + clientId, style);
    }
}
