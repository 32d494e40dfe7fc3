// Stand-in for Wwise's sound engine: events are posted and given playing IDs; nothing is heard.
using UnityEngine;

public static class AkSoundEngine
{
    static uint lastId;

    public static uint PostEvent(string eventName, GameObject gameObject) => ++lastId;

    public static void StopPlayingID(uint playingId) { }
}
