/// <summary>
/// Widens the player's secret-area light while they are inside it (Player.HitTrigger); the box is
/// all it needs, so the trigger's own create, reset and update serve.
/// </summary>
public class ShowSecretArea : Trigger
{
}
