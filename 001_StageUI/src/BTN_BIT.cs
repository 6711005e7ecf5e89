/// <summary>
/// Bit flags for held inputs. Q, E and SPACE reuse the UP, LEFT and RIGHT bits. MOVE_BUTTON is
/// W|D|S|A (1+2+4+8 = 15), and AIM_BUTTON is 32|64 (96).
/// </summary>
public enum BTN_BIT : uint
{
    NONE = 0u,
    W_BUTTON = 1u,
    D_BUTTON = 2u,
    S_BUTTON = 4u,
    A_BUTTON = 8u,
    UP_BUTTON = 16u,
    LEFT_BUTTON = 32u,
    RIGHT_BUTTON = 64u,
    Q_BUTTON = 16u,
    E_BUTTON = 32u,
    SPACE_BUTTON = 64u,
    ESC_BUTTON = 128u,
    TAB_BUTTON = 256u,
    LOOKUP = 65536u,
    MOVE_BUTTON = 15u,
    AIM_BUTTON = 96u,
}
