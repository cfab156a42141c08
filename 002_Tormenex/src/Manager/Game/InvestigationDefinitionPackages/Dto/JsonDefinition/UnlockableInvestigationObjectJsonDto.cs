/*
 * JSON shape for the lock on an unlockable object: a LockType string, a password and its length.
 * Also defines a closed set of lock kinds with the string ids digit and text.
 */
using System;
using System.Linq;
using Abp.AutoMapper;
using Abp.Application.Services.Dto;

namespace Tormenex.Manager.Game.InvestigationDefinitionPackages.Dto.JsonDefinition
{
    [AutoMap(typeof(UnlockableInvestigationObject))]
    public class UnlockableInvestigationObjectJsonDto : EntityDto<Guid>
    {
        public string LockType { get; set; }
        public string Password { get; set; }
        public int PasswordLength { get; set; }
    }

    public class UnlockableInvestigationObjectType
    {
        public static readonly UnlockableInvestigationObjectType Digit
            = new UnlockableInvestigationObjectType { Id = "digit" };

        public static readonly UnlockableInvestigationObjectType Text
            = new UnlockableInvestigationObjectType { Id = "text" };

        /// <summary>
        /// Static initializers run in declaration order, so this array must follow Digit and Text
        /// or it would hold nulls.
        /// </summary>
        private static readonly UnlockableInvestigationObjectType[] All = new[] {
            Digit, Text
        };

        public static UnlockableInvestigationObjectType GetById(string id)
        {
            // Case-sensitive: GetById("digit") returns Digit, while an unknown or null id throws
            // InvalidOperationException from First.
            return All.First(o => o.Id == id);
        }

        public string Id { get; set; }

        private UnlockableInvestigationObjectType()
        {
        }
    }
}
