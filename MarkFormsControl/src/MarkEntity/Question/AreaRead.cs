namespace MarkEntity.Question;

// An area whose value is read from the scan (its block code keys the answers).
public class AreaRead : Area { }

public class AreaBarcode : AreaRead { }

public class AreaOcr : AreaRead { }

public class AreaHandMark : AreaRead { }
