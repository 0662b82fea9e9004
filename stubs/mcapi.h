/* Stand-in for the motion controller's driver (mcapi64.dll) and its dialog library
   (mcdlg64.dll): what the two stand-ins share. The values match the enums of
   002_McapiNet/src/Mcapi.cs. This is not the maker's code; see README.md. */

enum { ERROR_SUCCESS, ERROR_NOT_INSTALLED, ERROR_INVALID_HANDLE, ERROR_INVALID_AXIS,
	ERROR_INVALID_PARAMETER, ERROR_INVALID_STATE, ERROR_FILE };
enum { MODULE_NONE, MODULE_SERVO, MODULE_STEPPER };
enum { MT_SERVO, ST_OPEN_LOOP, ST_CLOSED_LOOP };
enum { IN_ENCODER, IN_STEP_DIR };
enum { OM_POSITION, OM_VELOCITY };
enum { CT_UNKNOWN, CT_PCI, CT_USB, CT_ISA };

#define MAX_AXES 2
#define DIO_CHANNELS 16

struct axis
{
	/* fixed by the hardware */
	int module, motor, input, power_on_mode, amp_faulted;
	/* settings and state */
	double scale, speed;
	int on, mode, fatal, ampfault, dir_neg, moving;
	double pos, target, start, end, t0;
};

struct controller
{
	int id, type, axes;
	struct axis axis[MAX_AXES];
	int powered;
	int dio[DIO_CHANNELS];
};

/* The installed controller at index, or NULL past the last one */
const struct controller *mc_installed(int index);
/* The controller open under a handle, or NULL */
struct controller *mc_controller(short hCtlr);
/* Sets *a to an axis of an open controller and returns 0, or returns the error of a bad call */
int mc_axis(short hCtlr, short axis, struct axis **a);
