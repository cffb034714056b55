/*
 * Sets every command token of a date expression to one fixed date, by default the current time,
 * and clears each token's UseSystemDateTime flag.
 */
using System.Linq;
using CymeNia.UDF.Databinding.DateTimeData;

namespace BelneNor.ExtensionMethods
{
	public static class DateTimeExpressionExtensions
	{
		public static void SetCommandTokenDate(this DateTimeExpression expression, DateTime? dateTime = null)
		{
			// The date is read once before the loop, so all tokens get the same value.
			var date = dateTime ?? DateTime.Now;

			foreach (var token in expression.Tokens.OfType<CommandToken>())
			{
				token.Date = date;

				if (token.UseSystemDateTime)
				{
					token.UseSystemDateTime = false;
				}
			}
		}
	}
}
