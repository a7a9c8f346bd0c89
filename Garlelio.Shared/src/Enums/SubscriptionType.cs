/*
 * Subscription tiers Free, Free_2026 and Pro; Free is 0 and the default.
 */
namespace Garlelio.Shared.Enums;

public enum SubscriptionType
{
    Free,
    Free_2026,
    Pro
}
