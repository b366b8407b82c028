/*
 * Builds SQL text for reading channel and parameter definitions, with each class overriding
 * ToString to return a finished query whose ids are written straight into the text. Every builder
 * starts from a fixed template and uses string Replace to fill in values held by the shared base
 * class: the product id, and the channel or parameter id kept as Filter. When the base reports
 * Filtered, the scalar and boolean builders turn the filter placeholder into an " AND <id column>
 * = id" clause. Otherwise the placeholder becomes empty and the query returns all rows. Callers
 * construct a builder and call ToString, and each call rebuilds the text from the template.
 */
namespace Pritatia.Efi.Db
{
	using System;

	public class ScalarChannelQueryStringBuilder : PritatiaProductDbQueryBuilder
	{
		/// <summary>
		/// Both halves of the UNION use this one list, so the two SELECTs return the same columns
		/// in the same order, as UNION requires.
		/// </summary>
		private const string ScalarChannelColumns = "c.id, label, c.shortName, c.description, c.symbol, c.category, toolTip, color, minDescription, maxDescription, prefix, suffix, format";

		/// <summary>
		/// The first SELECT returns channels that have a limit-override row for the product. The
		/// second returns every other scalar channel, joined to its default limits in
		/// tblScalarLimits, by excluding the ids the override subquery finds. UNION also removes
		/// duplicate rows. The filter placeholder appears once per half, and in the second half it
		/// sits after the NOT IN parenthesis, so a filter narrows the outer query rather than the
		/// subquery.
		/// </summary>
		public const string ScalarChannelQueryString =
			"SELECT " + ScalarChannelColumns + @"
                                                    FROM tblProductChannelLimitOverrides overs
                                                    INNER JOIN tblChannels c ON overs.channelId = c.id
                                                    INNER JOIN tblScalarChannels sc ON c.id = sc.channelId                                                     
                                                    INNER JOIN tblScalarUnits su ON su.id = sc.unitId
                                                    INNER JOIN luFormats f ON su.formatId = f.id
                                                    WHERE productId = @productId%%PARAM_FILTER%%
                                                        UNION
                                                    SELECT " + ScalarChannelColumns + @"
                                                    FROM tblChannels c 
                                                    INNER JOIN tblScalarChannels sc ON c.id = sc.channelId 
                                                    INNER JOIN tblScalarUnits su ON su.id = sc.unitId
                                                    INNER JOIN tblScalarLimits sl ON sc.limitId = sl.id
                                                    INNER JOIN luFormats f ON su.formatId = f.id
                                                    WHERE c.id NOT IN 
                                                            (SELECT c.id 
                                                            FROM tblProductChannelLimitOverrides overs 
                                                            INNER JOIN tblChannels c ON overs.channelId = c.id 
                                                            WHERE productId = @productId)%%PARAM_FILTER%%;";

		public ScalarChannelQueryStringBuilder(int productId) : base(productId)
		{
		}

		public ScalarChannelQueryStringBuilder(int productId, int channelId) : base(productId, channelId)
		{
		}

		public override string ToString()
		{
			// String.Replace swaps every occurrence, so all three @productId markers get the
			// number. For example, productId 7 gives "productId = 7" in both halves and in the
			// subquery.
			string customQuery = ScalarChannelQueryString.Replace("@productId", ProductId.ToString());
			string channelFilter = "";

			if (this.Filtered)
			{
				channelFilter = " AND c.id = " + this.Filter.ToString();
			}

			// Replace also fills every copy of the filter token, so both halves of the UNION get
			// the same clause, for example " AND c.id = 12" for Filter 12.
			return customQuery.Replace(PritatiaProductDbQueryBuilder.EntityFilterStringToken, channelFilter);
		}
	}

	public class BooleanParameterQueryStringBuilder : PritatiaProductDbQueryBuilder
	{
		/// <summary>
		/// "WHERE 1 = 1" gives the optional filter a condition to attach to, so the filter text can
		/// always begin with " AND ".
		/// </summary>
		internal const string BooleanParameterQueryString = "SELECT p.id, label, p.shortName, p.description, p.symbol, p.category, toolTip, zero, nonZero, bu.id as unitId\r\n                                                    FROM tblBooleanParameters bools\r\n                                                    INNER JOIN tblParameters p ON bools.parameterId = p.id\r\n                                                    INNER JOIN tblBooleanUnits bu ON bu.id = bools.booleanId\r\n                                                    WHERE 1 = 1%%PARAM_FILTER%%;";

		/// <summary>
		/// Passes -1 as the product id. The boolean templates contain no product marker, so the
		/// product id never reaches the query text.
		/// </summary>
		private BooleanParameterQueryStringBuilder() : base(-1)
		{
		}

		/// <summary>
		/// The parameter id becomes the base Filter, which ToString matches against p.id.
		/// </summary>
		public BooleanParameterQueryStringBuilder(int parameterId) : base(-1, parameterId)
		{
		}

		public override string ToString()
		{
			string customQuery = BooleanParameterQueryString;
			string paramFilter = "";

			if (this.Filtered)
			{
				paramFilter = " AND p.id = " + this.Filter.ToString();
			}

			return customQuery.Replace(EntityFilterStringToken, paramFilter);
		}
	}

	public class BooleanChannelQueryStringBuilder : PritatiaProductDbQueryBuilder
	{
		/// <summary>
		/// Has the same shape as the boolean parameter template but reads tblBooleanChannels joined
		/// to tblChannels, and its filter is on c.id.
		/// </summary>
		internal const string BooleanChannelQueryString = "SELECT c.id, label, c.shortName, c.description, c.symbol, c.category, toolTip, zero, nonZero, bu.id as unitId\r\n                                                    FROM tblBooleanChannels bools\r\n                                                    INNER JOIN tblChannels c ON bools.channelId = c.id\r\n                                                    INNER JOIN tblBooleanUnits bu ON bu.id = bools.booleanId\r\n                                                    WHERE 1 = 1%%PARAM_FILTER%%;";

		private BooleanChannelQueryStringBuilder() : base(-1)
		{
		}

		public BooleanChannelQueryStringBuilder(int channelId) : base(-1, channelId)
		{
		}

		public override string ToString()
		{
			string customQuery = BooleanChannelQueryString;
			string paramFilter = "";

			if (this.Filtered)
			{
				paramFilter = " AND c.id = " + this.Filter.ToString();
			}

			return customQuery.Replace(EntityFilterStringToken, paramFilter);
		}
	}

	public class EnumerationParameterQueryStringBuilder : PritatiaProductDbQueryBuilder
	{
		/// <summary>
		/// Returns id and description pairs for the enum values linked to this product's
		/// enumeration of the parameter, in links.[order] order. A value is kept only when the
		/// firmware version lies in the half-open range from minVersion up to but not including
		/// maxVersion, and COALESCE replaces a null maxVersion with a fixed upper bound. The
		/// template has no filter placeholder, so this builder has no unfiltered form.
		/// </summary>
		internal const string EnumerationParameterQueryString = "SELECT links.[value] as id, ev.[label] as description FROM tblParameters params\r\n                                    JOIN tblEnumerationParameters ep on ep.[parameterId] = params.id AND params.id = @parameterId\r\n                                    JOIN tblProducts prods on prods.id = ep.productId AND ep.productId = @productId\r\n                                    JOIN tblEnumValueLinks links on (links.[productId] = ep.productId AND ep.productId = @productId and ep.enumId = links.enumId)\r\n                                    JOIN tblEnumValues ev on ev.[id] = links.[symbolId]\r\n                                    WHERE @firmwareVersion >= links.[minVersion] AND @firmwareVersion < COALESCE(links.[maxVersion], 0xFFFFFFF)\r\n                                    ORDER BY links.[order];";

		private EnumerationParameterQueryStringBuilder() : base(-1)
		{
		}

		/// <summary>
		/// The property can be changed after construction, and ToString uses its current value.
		/// </summary>
		public int FirmwareVersion { get; set; }

		public EnumerationParameterQueryStringBuilder(int productId, int parameterId, int firmwareVersion) : base(productId, parameterId)
		{
			this.FirmwareVersion = firmwareVersion;
		}

		public override string ToString()
		{
			// Filter supplies the parameter id. For example, product 3, parameter 40 and firmware
			// 300 give "params.id = 40", "ep.productId = 3" and "300 >= links.[minVersion] AND 300
			// < COALESCE(...)".
			return EnumerationParameterQueryString.Replace("@productId", this.ProductId.ToString()).Replace("@firmwareVersion", this.FirmwareVersion.ToString()).Replace("@parameterId", this.Filter.ToString());
		}
	}

	public class EnumerationChannelQueryStringBuilder : PritatiaProductDbQueryBuilder
	{
		public EnumerationChannelQueryStringBuilder(int productId, int channelId) : base(productId, channelId)
		{
		}

		public override string ToString()
		{
			throw new Exception("TODO - NOT IMPLEMENTED YET!: EnumerationChannelQueryStringBuilder");
		}
	}
}
