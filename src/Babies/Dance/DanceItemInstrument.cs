/*
 * Steps through an audio score one frame per call. Each Step plays every element of the current
 * frame through the shared audio manager at that element's volume. It then advances, either to the
 * next frame in a cycle or to a random different frame. Rest rewinds to frame 0.
 */
using UnityEngine;

using SagoAudio;

namespace Babies.Dance
{
public class DanceItemInstrument : MonoBehaviour
{
    [SerializeField] public PlaybackMode Mode;
    [SerializeField] public AudioAnimation Score;
    public enum PlaybackMode { Cycle, Random };
    
    private Transform m_Transform;
    
    public Transform Transform {
        get {
            m_Transform = m_Transform ?? GetComponent<Transform>();
            return m_Transform;
        }
    }
    
	public int Step()
    {
        int numPlayers = 0;
        if(Score) {
            numPlayers = PlayScoreAt(Score, CurrentFrame);
            // The frame index moves on only after the current frame has played.
            CurrentFrame = (Mode == PlaybackMode.Random) ? RandomFrame : NextFrame;
        }
        return numPlayers;
    }
    
    public void Rest()
    {
        CurrentFrame = 0;
    }
            
    private int CurrentFrame { get; set; }
    
    private int NextFrame {
        get { return (CurrentFrame + 1) % Score.FrameCount; }
    }
    
    private int RandomFrame {
        // Adds 1 to FrameCount-1, because the integer Random.Range excludes its maximum, so the
        // current frame is never repeated. With 4 frames at frame 2, the result is 3, 0 or 1.
        get { return (CurrentFrame + Random.Range(1, Score.FrameCount)) % Score.FrameCount; }
    }
    
    private int PlayScoreAt(AudioAnimation score, int frame)
    {
        AudioAnimationElement[] elements = score.ElementsAt(frame);
        foreach(AudioAnimationElement element in elements) {
            AudioPlayer player = AudioManager.Instance.Play(element.AudioClip);
            player.Volume = element.Volume;
        }
        // The element count equals the number of sounds started.
        return elements.Length;
    }
}
}
