using System.Diagnostics.CodeAnalysis;

namespace Pritatia.Efi.Db
{
    /// <summary>
    /// Provides tools to build SQL query strings for the product Scalar parameter value limits.
    /// </summary>
    public abstract class PritatiaProductDbQueryBuilder
    {
        /// <summary>
        /// The token appears twice in the query, once in each half of the UNION. ToString replaces
        /// both with the same filter text, or with nothing when unfiltered.
        /// </summary>
        internal const string EntityFilterStringToken = "%%PARAM_FILTER%%";
        private int _id;

        /// <summary>
        /// Private so that every builder carries a product id.
        /// </summary>
        private PritatiaProductDbQueryBuilder ()
        {
        }

        public PritatiaProductDbQueryBuilder(int productId, int filterId) : this (productId)
        {
            Filter = filterId;
        }

        public PritatiaProductDbQueryBuilder (int productId)
        {
            ProductId = productId;
        }

        public bool Filtered { get; internal set; } = false;

        /// <summary>
        /// Any assignment, including 0, marks the builder as filtered, and only internal code can
        /// clear Filtered again.
        /// </summary>
        public int Filter { get => _id;
            set
            {
                _id = value;
                Filtered = true;
            }
        }
        public int ProductId { get; set; }

        /// <summary>
        /// Rebuilt from the current properties on every read, so later changes to ProductId or
        /// Filter show up.
        /// </summary>
        public string QueryString { get => ToString(); }
    }

    /// <summary>
    /// Provides tools to build SQL query strings that return collections of <see cref="Datalogging.ParameterValueLimits"/> objects.
    /// </summary>
    [SuppressMessage("Critical Code Smell", "S1192:String literals should not be duplicated", Justification = "This is by design to make the query string easier to read.")]
    public class ScalarParameterQueryStringBuilder : PritatiaProductDbQueryBuilder
    {
        private const string ScalarParameterColumns = @"p.id, label, p.shortName, p.description, p.symbol, p.category, toolTip, minDescription, maxDescription, prefix, suffix, format";
        /// <summary>
        /// The first half returns the parameters this product overrides and the second half all the
        /// others. In the second half the filter token sits after the subquery's closing
        /// parenthesis, so it restricts the outer query.
        /// </summary>
        internal const string ScalarParameterQueryString = @"SELECT p.id, label, p.shortName, p.description, p.symbol, p.category, toolTip, minDescription, maxDescription, prefix, suffix, format
                                                    FROM tblProductParameterLimitOverrides overs
                                                    INNER JOIN tblParameters p ON overs.parameterId = p.id
                                                    INNER JOIN tblScalarParameters sp ON p.id = sp.parameterId 
                                                    INNER JOIN tblScalarUnits su ON su.id = sp.unitId
                                                    INNER JOIN luFormats f ON su.formatId = f.id
                                                    WHERE productId = @productId%%PARAM_FILTER%%
                                                        UNION
                                                    SELECT p.id, label, p.shortName, p.description, p.symbol, p.category, toolTip, minDescription, maxDescription, prefix, suffix, format
                                                    FROM tblParameters p 
                                                    INNER JOIN tblScalarParameters sp ON p.id = sp.parameterId 
                                                    INNER JOIN tblScalarUnits su ON su.id = sp.unitId
                                                    INNER JOIN tblScalarLimits sr ON sp.limitId = sr.id
                                                    INNER JOIN luFormats f ON su.formatId = f.id
                                                    WHERE p.id NOT IN 
                                                            (SELECT p.id 
                                                            FROM tblProductParameterLimitOverrides overs 
                                                            INNER JOIN tblParameters p ON overs.parameterId = p.id 
                                                            WHERE productId = @productId)%%PARAM_FILTER%%;";
        /// <summary>
        /// Constructs a query string builder that will return all the value limits for a product.
        /// </summary>
        /// <param name="productId">Product whose parameter limits to search for.</param>
        /// <remarks>This query string builder returns all <see cref="ParameterValueLimits"/> objects from the specified product.</remarks>
        public ScalarParameterQueryStringBuilder(int productId) : base(productId)
        {
        }


        /// <summary>
        /// Constructs a query builder to construct a query that will return a single <see cref="ParameterValueLimits"/>.
        /// </summary>
        /// <param name="productId">Product that this parameter value limit is for.</param>
        /// <param name="parameterId">Id of the parameter to return.</param>
        public ScalarParameterQueryStringBuilder(int productId, int parameterId) : base(productId, parameterId)
        {
        }


        public override string ToString()
        {
            // The id is spliced into the text rather than bound, so the query runs without a
            // @productId parameter. Example: ProductId 7 with Filter 12 gives "WHERE productId = 7
            // AND p.id = 12" in the first half.
            string result = ScalarParameterQueryString.Replace("@productId", ProductId.ToString());
            string filterString = "";
            if (Filtered)
            {
                filterString = " AND p.id = " + Filter.ToString();
            }

            return result.Replace(EntityFilterStringToken, filterString);
        }
    }
}
