// Stand-in for the UniTask library's PlayerLoopTiming (Cysharp.Threading.Tasks): the frame phase a wait resumes in.
namespace Cysharp.Threading.Tasks
{
    public enum PlayerLoopTiming
    {
        Update
    }
}
