/*
 * Health center categories; the COVID-19 ones sit in a separate range starting at 1000.
 */
namespace Lorveza.Com.THS.Enums
{
    public enum HealthCenterCategory : int
    {
        None = 0,
        General = 1,
        Covid19PublicTreatmentCenter = 1000,
        Covid19PersonnelMonitoringCenter = 1001,
        Covid19CommunityMonitoringStation = 1002
    }
}
