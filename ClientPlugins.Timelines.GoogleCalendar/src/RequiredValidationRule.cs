/*
 * Validation rule for required fields: fails with a fixed message when the value's text is empty.
 */
using System.Globalization;
using System.Windows.Controls;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class RequiredValidationRule : ValidationRule
    {
		public override ValidationResult Validate( object value, CultureInfo cultureInfo )
		{
			var result = new ValidationResult( true, null );
			// Null maps to an empty string and fails, while whitespace passes.
			var valueAsString = (value ?? string.Empty).ToString();
			if (valueAsString.Length <= 0)
			{
				result = new ValidationResult( false, "This field cannot be left empty" );
			}
			return result;
		}
	}
}
