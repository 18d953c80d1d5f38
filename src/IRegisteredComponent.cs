/*
 * Implementers report a base class Type through a single parameterless method.
 */
using System;

namespace RenriVo.Base;

public interface IRegisteredComponent
{
    Type GetRegisteredComponentBaseClassType();
}
