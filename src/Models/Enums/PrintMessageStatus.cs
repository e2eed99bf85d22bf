/*
 * Gives a print message's states: Pending 0, InProgress 1, Printed 2, Error 3.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

namespace TabletDirector.Models.Enums
{
	public enum PrintMessageStatus
    {
		Pending,
		InProgress,
		Printed,
		Error
	}
}
