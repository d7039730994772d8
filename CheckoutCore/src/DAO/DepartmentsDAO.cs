/*
 * Holds one department: its VAT link as id, text and percentage; department_defaultMarge and
 * department_maxPercentageDiscount as doubles; and its allow, description and serial settings as
 * ints. The exception is department_allowOpenprice, which is a string.
 */
namespace CheckoutCore.DAO
{
    public class DepartmentsDAO
    {
        public int department_departmentId { get; set; }
        public string department_description { get; set; }
        public int department_vatId { get; set; }
        public string department_vatDescription { get; set; }
        public double department_vatPercentage { get; set; }
        public int department_allowNegative { get; set; }
        public double department_defaultMarge { get; set; }
        public string department_posManualDescription { get; set; }
        public int department_descriptions { get; set; }
        public int department_descriptionsRequired { get; set; }
        public int department_serials { get; set; }
        public int department_serialsRequired { get; set; }
        public double department_maxPercentageDiscount { get; set; }
        public string department_allowOpenprice { get; set; }
    }
}
