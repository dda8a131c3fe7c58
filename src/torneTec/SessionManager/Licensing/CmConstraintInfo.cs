using torneTec.SessionManager.Licensing.Gateway;
using System.Collections.Generic;

namespace torneTec.SessionManager.Licensing
{
    /// <summary>
    /// Wraps the constraints of one ticket license. Without constraint information (null) the
    /// license has no constraints.
    /// </summary>
    class CmConstraintInfo
    {
        #region member fields

        private List<JsonGetConstraintInformation.JsonConstraint> constraints = new List<JsonGetConstraintInformation.JsonConstraint>();

        #endregion

        #region Ctor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="constraintInfo">The constraints of the license entry, may be null.</param>
        internal CmConstraintInfo(JsonGetConstraintInformation.JsonConstraintInfo constraintInfo)
        {
            if (constraintInfo != null && constraintInfo.Constraints != null)
            {
                constraints.AddRange(constraintInfo.Constraints);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// True if a constraint asks for a torneTec container.
        /// </summary>
        internal bool HasTornetecContainerRequiredConstraint
        {
            get { return FindConstraint(Constants.ProductCodeTornetecContainer) != null; }
        }

        /// <summary>
        /// True if a constraint asks for a WIBU-KEY.
        /// </summary>
        internal bool HasWibuKeyIdRequiredConstraint
        {
            get { return FindConstraint(Constants.ProductCodeWibuKeyId) != null; }
        }

        /// <summary>
        /// The key id named by the WIBU-KEY constraint, or "n/a" if there is none.
        /// </summary>
        internal string RequiredWibuKeyId
        {
            get
            {
                JsonGetConstraintInformation.JsonConstraint constraint = FindConstraint(Constants.ProductCodeWibuKeyId);
                return (constraint != null && !string.IsNullOrEmpty(constraint.Name)) ? constraint.Name : "n/a";
            }
        }

        /// <summary>
        /// The constraint descriptions in order, each joined to the one before by its conjunction
        /// type, e.g. "A AND B". Empty when there are no constraints.
        /// </summary>
        internal string FullConstraintInfo
        {
            get
            {
                string result = string.Empty;

                foreach (JsonGetConstraintInformation.JsonConstraint constraint in constraints)
                {
                    if (!string.IsNullOrEmpty(result))
                    {
                        result += " " + (string.IsNullOrEmpty(constraint.ConjunctionType) ? "AND" : constraint.ConjunctionType.ToUpperInvariant()) + " ";
                    }

                    result += constraint.Description ?? constraint.Name;
                }

                return result;
            }
        }

        #endregion

        #region private methods

        private JsonGetConstraintInformation.JsonConstraint FindConstraint(int productCode)
        {
            return constraints.Find(constraint => constraint.ProductCode == productCode);
        }

        #endregion
    }
}
