/*
 * Platform service that formats a DateTime as short date, medium date or time text. Callers
 * resolve it through DependencyService and cope with its absence.
 */
using System;

namespace obroza.Interfaces
{
    public interface IDeviceDateTimeService
    {
        string ConvertToDeviceShortDateFormat(DateTime inputDateTime);
        string ConvertToDeviceMediumDateFormat(DateTime inputDateTime);
        string ConvertToDeviceTimeFormat(DateTime inputDateTime);
    }
}
