/*
 * Defines the replenishment strategies as an enum whose members have explicit, fixed integer
 * values.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Web.Http.ModelBinding;
using System.ComponentModel.DataAnnotations;
using DataAnnotationsExtensions;
using AutoMapper;
using TabletDirector.Models.DatabaseModels;
using System.Security.Claims;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;

namespace TabletDirector.Models.DatabaseModels
{
    public enum ReplenishmentAlgorithm
    {
        /// <summary>
        /// Numbering starts at 1, so the default enum value 0 matches no named member.
        /// </summary>
        Location = 1,
        Zone = 2,
        Zone_OpenOrders = 3
    }
}
