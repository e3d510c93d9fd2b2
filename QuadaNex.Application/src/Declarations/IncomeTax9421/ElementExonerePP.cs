/*
 * Pairs an exempt amount with a nested nature reference that carries a code; PersonnelPermanent
 * lists these in its optional listElementsExonere.
 */
using System.Xml.Serialization;

namespace QuadaNex.Application.Declarations.IncomeTax9421
{
    public class ElementExonerePP {
        
        private double montantExonereField;
        
        private RefNatureElementExonere refNatureElementExonereField;
        
        public double montantExonere {
            get {
                return this.montantExonereField;
            }
            set {
                this.montantExonereField = value;
            }
        }
        
        /// <summary>
        /// When this is null, the refNatureElementExonere element is omitted, so the amount appears
        /// without any code.
        /// </summary>
        public RefNatureElementExonere refNatureElementExonere {
            get {
                return this.refNatureElementExonereField;
            }
            set {
                this.refNatureElementExonereField = value;
            }
        }
    }

    /// <summary>
    /// Serialized as an element with one code child inside each exempt element.
    /// </summary>
    public class RefNatureElementExonere {
        
        private string codeField;
        
        public string code {
            get {
                return this.codeField;
            }
            set {
                this.codeField = value;
            }
        }
    }
}
