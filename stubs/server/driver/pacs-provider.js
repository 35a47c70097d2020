// Stand-in for the server's PACS driver: the find section reads the exam from the PACS window,
// the set section (after the separator line) writes the report back.
if (getWindowEx("PACS", "")) {
    p.Name = getEleText("1 1");
    p.PatientId = getEleText("1 2");
    p.ExamId = getEleText("1 3");
    p.ExamDesc = getEleText("1 4");
}
//------
if (getWindowEx("PACS", "")) {
    setEleText("2 1", dfe);
    setEleText("2 2", dce);
}
