/*
 * Exception whose Message is fixed, whatever it was constructed with.
 */
using System;
namespace Jalreren.Core.Configuration.ServiceException
{
	public class InvalidRecord : Exception
	{
		public override string Message { get => "Invalid record"; }
	}
}
