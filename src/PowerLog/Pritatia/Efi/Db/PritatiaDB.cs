/*
 * Lists the value kinds a product database entry is classified as, with Unclassified as the zero
 * default.
 */
namespace Pritatia.Efi.Db
{
	using System;
	using System.Data.SqlClient;

	public enum PritatiaDbValueTypes
	{
			Unclassified,
			Scalar,
			Enumeration,
			Boolean
	}
}
