/*
 * A platform component that can be reset with a list of named parameters and then started.
 */
using System;
using DraroVia.Common.DTO;
using System.Collections.Generic;
namespace DraroVia.Common.ComponentModel.InterfaceProvider
{
	public interface IInterfaceProvider :  IPlatformComponent, IDisposable
    {
        void Reset(List<DraroVia.Common.DTO.DtoNamedParameter> parameters);
        void Start();
    }
}
