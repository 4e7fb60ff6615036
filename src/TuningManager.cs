using System.Collections.Generic;
using System.Linq;

namespace Peltania.Electronics
{
    /// <summary>
    /// Live tuning of the variables flagged IsTuned. Tuning moves a variable's Value, which the
    /// parts read through SetVariables, and leaves its Expression alone; so the Expression holds
    /// the default, the value from before tuning started.
    /// </summary>
    public class TuningManager
    {
        private CircuitDiagram diagram;

        public TuningManager(CircuitDiagram diagram)
        {
            this.diagram = diagram;
        }

        /// <summary>
        /// Evaluates each tuned variable from its Expression again and recalculates the parts
        /// with the restored values.
        /// </summary>
        public void ResetToDefault(CircuitDiagram diagram)
        {
            foreach (Variable variable in TunedVariables())
            {
                variable.EvaluateVariable();
            }
            diagram.CalculateComponents();
        }

        /// <summary>
        /// Makes the tuned values the new defaults by writing them into the Expressions.
        /// </summary>
        public void SetToDefault()
        {
            foreach (Variable variable in TunedVariables())
            {
                variable.Expression = ExpressionHelper.ComplexToString(variable.Value);
            }
        }

        public void DeactivateTuning(string variableName)
        {
            foreach (Variable variable in TunedVariables().Where(v => v.Name == variableName))
            {
                variable.IsTuned = false;
            }
        }

        private List<Variable> TunedVariables()
        {
            return diagram.Variables.Where(v => v.IsTuned).ToList();
        }
    }
}
