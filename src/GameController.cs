/*
 * Declares shared game types: causes for ending a game, a save and load contract using a
 * formatter, and a fill-percentage query.
 */
using System.IO;
using System.Runtime.Serialization;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public enum EndGameCause { Victory, Defeat, RestartFromStart, RestartFromLastWave, QuitToMenu, CloseGame }

public interface ISerializable
{
    void Serialize(IFormatter formatter, Stream stream);
    void Deserialize(IFormatter formatter);
}

public interface IFillable
{
    float GetFillPercent();
}
