/*
 * Abstract base requiring derived types to implement Clone and Calculate.
 */
namespace Peltania.Electronics {

    public abstract class ElectronicBase {

        protected ElectronicBase() { }

        public abstract ElectronicObject Clone();

        public abstract void Calculate(double f);
    }
}
