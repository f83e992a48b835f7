/*
 * Role DTO keyed by a Guid, new per instance, exposed as Uid text.
 */
using DraroVia.DTO;
using System;

namespace DraroVia.Common.Authentication.DTO
{
    public class DtoUserRole : DtoBase
    {
        public Guid Id { get; set; } = Guid.NewGuid();

        public string Name { get; set; }

        public override string Uid => Id.ToString();
    }
}
