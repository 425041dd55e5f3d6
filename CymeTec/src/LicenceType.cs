/*
 * Internal licence kinds numbered in order from zero; obsolete members keep their slots, so
 * EducationCampus is 6.
 */
namespace CymeTec
{
    internal enum LicenceType
    {
        None,
        EducationPG,
        StandardPG,
        Student,
        [System.Obsolete]
        Classroom, 
        [System.Obsolete]
        EducationDept,
        EducationCampus,
        StandardCampus,
        [System.Obsolete]
        StandardDept
    }
}
