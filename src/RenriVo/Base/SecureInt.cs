/*
 * Wraps an int, a bool and a float with a check value, so a change to the stored field made
 * outside the setter is noticed on read. Each setter stores the value and its XOR with
 * RenriVoUtility.sv. Each getter recomputes that XOR and, on a mismatch, calls SaveAttack and
 * SaveHp with its own code and the _quit flag from the constructor. Either way, the getter returns
 * the stored value.
 */
using UnityEngine;

namespace RenriVo.Base
{
    public class SecureInt {

        int _value;
        int _crc;
        bool _quit;
        public SecureInt(bool quit=false)
        {
            _quit = quit;
        }
        public int value
        {
            get
            {
                // The check is skipped while _crc is zero, as before the first assignment, when
                // the default value comes back unchecked.
                if (_crc != 0)
                {
                    int crc = _value ^ RenriVoUtility.sv;

                    if (crc != _crc)
                    {
                        RenriVoUtility.SaveAttack("8");
                        RenriVoUtility.SaveHp(8, _quit);
                        return _value;
                    }              
                }
                return _value;
            }
            set
            {
                _value = value;
                _crc = _value ^ RenriVoUtility.sv;
            }
        }
    }

    public class SecureBool {

        bool _value;
        int _crc;
        bool _quit;
        public SecureBool(bool quit = false)
        {
            _quit = quit;
        }
        public bool value
        {
            get
            {
                if (_crc != 0)
                {
                    int crc = (_value ? 1 : 0) ^ RenriVoUtility.sv;

                    if (crc != _crc)
                    {
                        RenriVoUtility.SaveAttack("7");
                        RenriVoUtility.SaveHp(7, _quit);
                        return _value;
                    }
                }
                return _value;
            }
            set
            {
                _value = value;
                _crc = (_value ? 1 : 0) ^ RenriVoUtility.sv;
            }
        }
    }

    public class SecureFloat
    {
        float _value;
        int _crc;
        bool _quit;
        public SecureFloat(bool quit = false)
        {
            _quit = quit;
        }
        public float value
        {
            get
            {
                if (_crc != 0)
                {
                    // Scaled by 1000 and truncated, so only three decimals take part; for example
                    // 2.5 gives 2500, and a change smaller than 0.001 can leave the check equal.
                    int crc = (int)(_value * 1000) ^ RenriVoUtility.sv;

                    if (crc != _crc)
                    {
                        RenriVoUtility.SaveAttack("9");
                        RenriVoUtility.SaveHp(9, _quit);
                        return _value;
                    }
                }
                return _value;
            }
            set
            {
                _value = value;
                // Uses the same formula as the getter, so an untouched value always matches.
                _crc = (int)(_value * 1000) ^ RenriVoUtility.sv;
            }
        }
    }
}
