/*
 * Holds one balance adjustment for a single troop type: an operation, the attribute it targets and
 * an operand. Create builds and initializes it in one call. A caller checks IsTarget for the troop
 * type, then passes each stat through GetAppliedResult with that stat's attribute; stats for any
 * other attribute come back unchanged.
 */
using UnityEngine;

namespace Player.Troop
{
    public enum BalanceAttribute
    {
        DAMAGE,
        HP,
        TRAIN_COST
    }

    public class TroopBalanceOption
    {
        private TroopType _troopType;
        private BalanceOpType _opType;
        private BalanceAttribute _targetAttribute;
        private float _value;

        public static TroopBalanceOption Create(TroopType troopType, BalanceOpType opType, BalanceAttribute targetAttribute, float value)
        {
            TroopBalanceOption balanceOption = new TroopBalanceOption();
            balanceOption.Init(troopType, opType, targetAttribute, value);
            return balanceOption;
        }

        public void Init(TroopType troopType, BalanceOpType opType, BalanceAttribute targetAttribute, float value)
        {
            _troopType = troopType;
            _opType = opType;
            _targetAttribute = targetAttribute;
            _value = value;
        }

        public bool IsTarget(TroopType troopType)
        {
            return (troopType == _troopType);
        }

        public float GetAppliedResult(float sourceValue, BalanceAttribute targetAttribute)
        {
            if (targetAttribute != _targetAttribute)
                return sourceValue;

            // An operation type not handled by the switch leaves the source value as it is.
            float result = sourceValue;

            switch (_opType)
            {
                case BalanceOpType.ADD:
                    result = sourceValue + _value;
                    break;
                case BalanceOpType.MULTIPLY:
                    result = sourceValue * _value;
                    break;
                case BalanceOpType.DIVIDE:
                    // A zero operand skips the division and returns the source value unchanged.
                    if (_value != 0)
                        result = sourceValue / _value;
                    break;
                case BalanceOpType.SUBTRACT:
                    // SUBTRACT is the only operation clamped at zero. For example, 5 - 8 gives 0,
                    // not -3. ADD and MULTIPLY can still go negative with a negative operand.
                    result = Mathf.Max(sourceValue - _value, 0);
                    break;
            }

            return result;
        }
    }
}
