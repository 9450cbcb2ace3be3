/// <summary>
/// Bare modal that builds its visual and runs an empty first-fill step.
/// </summary>
public class ModalTemplate:global::Modal
{
    bool _firstFill = true;
    public ModalTemplate()
    {
        createVisual();
        
        fill();
    }
    
    void fill()
    {
        if(_firstFill)
        {
        }
            
        _firstFill = false;
    }
}
