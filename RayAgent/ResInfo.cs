/*
 * Plain data holders with public settable properties: PacsInfo carries the patient and exam fields
 * a provider script writes through p, and ResInfo pairs a result text with a success flag.
 */
namespace RayAgent
{
    public class ResInfo
    {
        public string Res { get; set; }

        public bool Success { get; set; }
    }

    public class PacsInfo
    {
public PacsInfo() {}
        

        public string Name { get; set; }

        public string Age { get; set; }

        public string Gender { get; set; }

        public string PatientId { get; set; }

        public string ExamId { get; set; }

        /// <summary>
        ///  Exam description 
        /// </summary>
        public string ExamDesc { get; set; }

        /// <summary>
        /// Not set in the placeholder record, so it can be null.
        /// </summary>
        public string Dfe { get; set; }

        public string Dce { get; set; }
    }

}
