/*
 * Runs action when the bool is true and elseAction when it is false, skipping whichever one is
 * null.
 */
using System;

namespace Util
{
	public static class BoolExtensions
	{
		public static void If(this bool expression, Action action, Action elseAction = null)
		{
			if (expression)
			{
				if (action != null)
				{
					action.Invoke();
				}
			}
			else
			{
				if (elseAction != null)
				{
					elseAction.Invoke();
				}
			}
		}
	}
}
