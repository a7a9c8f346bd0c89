/*
 * Wraps the underlying exception under a fixed user-banned message.
 */
using System;

namespace Garlelio.Shared.Exceptions;

public class UserBannedException : Exception
{
    public UserBannedException(Exception ex) : base("User has been banned", ex)
    {
    }
}
