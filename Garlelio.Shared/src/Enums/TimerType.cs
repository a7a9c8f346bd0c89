/*
 * Timer kind: regular, break or pomodoro break; REGULAR is 0.
 */
namespace Garlelio.Shared.Enums;

public enum TimerType
{
    REGULAR,
    BREAK,
    POMODORO_BREAK
}
