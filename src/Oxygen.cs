/// <summary>
/// Refills the player's oxygen while they are inside it (Player.HitTrigger); the box is all it
/// needs, so the trigger's own create, reset and update serve.
/// </summary>
public class Oxygen : Trigger
{
}
