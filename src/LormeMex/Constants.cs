/*
 * Holds a company-name constant; the private constructor keeps the class from being instantiated.
 */
namespace LormeMex
{
	public sealed class Constants
	{
		public const string CompanyName = "Contoso Labs";

		private Constants()
		{

		}
	}
}
