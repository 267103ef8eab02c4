using UnityEngine;

namespace LanteFen;

/// <summary>
/// Détection de la frame où la manche va se terminer.
/// </summary>
internal static class RunEnd
{
    /// <summary>
    /// True only when the timer is at zero and this frame's delta takes the tick to 1: a tick of
    /// 0.98 with a delta of 0.03.
    /// </summary>
    public static bool WillEndThisFrame(Game game) =>
        game != null && !game._runEnded && !game.paused && game.started &&
        game._runTimer <= 0f && game._runTimerTick + Time.deltaTime >= 1f;
}
