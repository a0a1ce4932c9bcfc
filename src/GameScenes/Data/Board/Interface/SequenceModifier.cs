/*
 * Names the operators that bomb sequences use in UpdateModifierStep: Plus adds ModifierStep to
 * BombStep, and Multiply multiplies it.
 */
namespace GameScenes.Data.Board.Interface
{
	public class SequenceModifier
	{
		public SequenceModifier ()
		{
		}
		
		public enum Operator
		{
			Plus,
			Multiply
		}
	}
}
