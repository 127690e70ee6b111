/*
 * Names the three possible outcomes of a fight.
 */
namespace Assets.FFL.Scripts
{
    public enum FightResult
    {
        Win,
        Lose,
        Draw
    }
}
