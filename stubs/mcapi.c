/* Stand-in for the motion controller's driver, mcapi64.dll, which Mcapi imports: three
   controllers that live in this process, whose moves run in real time. It stands in for a
   device that these machines lack. This is not the maker's code; see README.md. */
#include <math.h>
#include <stdio.h>
#include <time.h>
#include "mcapi.h"

#define LIMIT 10000.0		/* travel limits at +/-LIMIT */
#define LAG 0.01			/* seconds that the actual position trails the trajectory by */
#define MAX_HANDLES 16

enum { SB_AXIS_ON = 0x0001, SB_FATAL_FOLLOW = 0x0002, SB_IN_POSITION = 0x0004, OP_AT_TARGET = 0x0008,
	SB_DIR = 0x0010, SB_PLIM = 0x0020, SB_MLIM = 0x0040, SB_HOME = 0x0080, SB_INDEXER = 0x0100,
	SB_AMPFAULT = 0x0200 };
#define OP_RESET 0x0002	/* Open: power-on state; OP_AUTO_INIT means nothing here */

struct param { int cbSize, NumberAxes; };
struct axis_config { int cbSize, ModuleType, MotorType; };
struct status { int cbSize, Status; };

/* The installed controllers as they power on */
static const struct controller installed[] =
{
	{ 0, CT_PCI, 2, { { MODULE_SERVO, MT_SERVO, IN_ENCODER, OM_POSITION, 0 },
		{ MODULE_STEPPER, ST_CLOSED_LOOP, IN_ENCODER, OM_POSITION, 0 } } },
	{ 1, CT_USB, 2, { { MODULE_STEPPER, ST_OPEN_LOOP, IN_STEP_DIR, OM_VELOCITY, 0 },
		{ MODULE_SERVO, MT_SERVO, IN_ENCODER, OM_POSITION, 1 } } },
	{ 2, CT_ISA, 0 },
};
#define INSTALLED ((int)(sizeof installed / sizeof installed[0]))

static struct controller state[INSTALLED];
static int handles[MAX_HANDLES];	/* index + 1 of the controller open under each handle, 0 when free */

static double now(void)
{
	struct timespec t;
	clock_gettime(CLOCK_MONOTONIC, &t);
	return t.tv_sec + t.tv_nsec / 1e9;
}

static void power_on(struct controller *c)
{
	int i;
	*c = installed[c - state];
	c->powered = 1;
	for (i = 0; i < c->axes; i++)
	{
		c->axis[i].mode = c->axis[i].power_on_mode;
		c->axis[i].scale = 1.0;
		c->axis[i].speed = 1000.0;
	}
}

/* Where the trajectory stands at time t; at rest, the position */
static double optimal(const struct axis *a, double t)
{
	double done = a->speed * (t - a->t0);
	if (!a->moving)
		return a->pos;
	if (done < 0)
		done = 0;
	if (done >= fabs(a->end - a->start))
		return a->end;
	return a->start + (a->end > a->start ? done : -done);
}

static double actual(const struct axis *a)
{
	return optimal(a, now() - LAG);
}

/* Ends a move whose trajectory is complete */
static void update(struct axis *a)
{
	if (a->moving && optimal(a, now()) == a->end)
	{
		a->pos = a->end;
		a->moving = 0;
	}
}

/* Halts a move where its trajectory stands */
static void halt(struct axis *a)
{
	if (a->moving)
	{
		a->pos = optimal(a, now());
		a->moving = 0;
	}
}

const struct controller *mc_installed(int index)
{
	return index >= 0 && index < INSTALLED ? &installed[index] : NULL;
}

struct controller *mc_controller(short hCtlr)
{
	return hCtlr > 0 && hCtlr <= MAX_HANDLES && handles[hCtlr - 1] ? &state[handles[hCtlr - 1] - 1] : NULL;
}

int mc_axis(short hCtlr, short axis, struct axis **a)
{
	struct controller *c = mc_controller(hCtlr);
	if (!c)
		return ERROR_INVALID_HANDLE;
	if (axis < 1 || axis > c->axes)
		return ERROR_INVALID_AXIS;
	*a = &c->axis[axis - 1];
	update(*a);
	return ERROR_SUCCESS;
}

/* Opens the axis a of a call, or returns the call's error */
#define AXIS(hCtlr, axis) struct axis *a; int error = mc_axis(hCtlr, axis, &a); if (error) return error

short MCAPI_Open(short id, int mode, const char *name)
{
	int i, h;
	for (i = 0; i < INSTALLED && installed[i].id != id; i++)
		;
	if (i == INSTALLED)
		return -ERROR_NOT_INSTALLED;
	for (h = 0; h < MAX_HANDLES && handles[h]; h++)
		;
	if (h == MAX_HANDLES)
		return -ERROR_INVALID_STATE;
	if (!state[i].powered || (mode & OP_RESET))
		power_on(&state[i]);
	handles[h] = i + 1;
	return h + 1;
}

int MCAPI_Close(short hCtlr)
{
	if (!mc_controller(hCtlr))
		return ERROR_INVALID_HANDLE;
	handles[hCtlr - 1] = 0;
	return ERROR_SUCCESS;
}

int MCAPI_TranslateErrorEx(int error, char *buffer, int size)
{
	static const char *texts[] = { "No error", "No controller is installed at this ID",
		"The controller handle is not open", "The controller has no such axis",
		"A parameter is out of range", "The axis is off, faulted or not in position mode",
		"The file could not be read" };
	if (size <= 0)
		return ERROR_INVALID_PARAMETER;
	snprintf(buffer, size, "%s", error >= 0 && error <= ERROR_FILE ? texts[error] : "Unknown error");
	return ERROR_SUCCESS;
}

int MCAPI_Reset(short hCtlr, short mode)
{
	struct controller *c = mc_controller(hCtlr);
	if (!c)
		return ERROR_INVALID_HANDLE;
	power_on(c);
	return ERROR_SUCCESS;
}

int MCAPI_GetConfigurationEx(short hCtlr, struct param *param)
{
	struct controller *c = mc_controller(hCtlr);
	if (!c)
		return ERROR_INVALID_HANDLE;
	if (param->cbSize < (int)sizeof *param)
		return ERROR_INVALID_PARAMETER;
	param->NumberAxes = c->axes;
	return ERROR_SUCCESS;
}

int MCAPI_GetAxisConfiguration(short hCtlr, short axis, struct axis_config *config)
{
	AXIS(hCtlr, axis);
	if (config->cbSize < (int)sizeof *config)
		return ERROR_INVALID_PARAMETER;
	config->ModuleType = a->module;
	config->MotorType = a->motor;
	return ERROR_SUCCESS;
}

int MCAPI_GetModuleInputMode(short hCtlr, short axis, int *mode)
{
	AXIS(hCtlr, axis);
	*mode = a->input;
	return ERROR_SUCCESS;
}

int MCAPI_GetOperatingMode(short hCtlr, short axis, int *mode)
{
	AXIS(hCtlr, axis);
	*mode = a->mode;
	return ERROR_SUCCESS;
}

int MCAPI_SetOperatingMode(short hCtlr, short axis, short flags, int mode)
{
	AXIS(hCtlr, axis);
	if (mode != OM_POSITION && mode != OM_VELOCITY)
		return ERROR_INVALID_PARAMETER;
	halt(a);
	a->mode = mode;
	return ERROR_SUCCESS;
}

int MCAPI_GetScale(short hCtlr, short axis, double *scale)
{
	AXIS(hCtlr, axis);
	*scale = a->scale;
	return ERROR_SUCCESS;
}

int MCAPI_GetPositionEx(short hCtlr, short axis, double *position)
{
	AXIS(hCtlr, axis);
	*position = actual(a);
	return ERROR_SUCCESS;
}

int MCAPI_GetOptimalEx(short hCtlr, short axis, double *position)
{
	AXIS(hCtlr, axis);
	*position = optimal(a, now());
	return ERROR_SUCCESS;
}

int MCAPI_GetTargetEx(short hCtlr, short axis, double *position)
{
	AXIS(hCtlr, axis);
	*position = a->target;
	return ERROR_SUCCESS;
}

int MCAPI_GetFollowingError(short hCtlr, short axis, double *following)
{
	double t = now();
	AXIS(hCtlr, axis);
	*following = optimal(a, t) - optimal(a, t - LAG);
	return ERROR_SUCCESS;
}

int MCAPI_GetStatusEx(short hCtlr, short axis, struct status *status)
{
	double p;
	AXIS(hCtlr, axis);
	if (status->cbSize < (int)sizeof *status)
		return ERROR_INVALID_PARAMETER;
	p = actual(a);
	status->Status = (a->on ? SB_AXIS_ON : 0) | (a->fatal ? SB_FATAL_FOLLOW : 0)
		| (a->moving ? 0 : SB_IN_POSITION) | (!a->moving && a->pos == a->target ? OP_AT_TARGET : 0)
		| (a->dir_neg ? SB_DIR : 0) | (p >= LIMIT ? SB_PLIM : 0) | (p <= -LIMIT ? SB_MLIM : 0)
		| (p == 0 ? SB_HOME | SB_INDEXER : 0) | (a->ampfault ? SB_AMPFAULT : 0);
	return ERROR_SUCCESS;
}

int MCAPI_IsStopped(short hCtlr, short axis, double timeout)
{
	struct timespec tick = { 0, 1000000 };
	double until = now() + timeout;
	struct axis *a;
	int error = mc_axis(hCtlr, axis, &a);
	if (error)
		return -error;
	while (a->moving && now() < until)
	{
		nanosleep(&tick, NULL);
		update(a);
	}
	return !a->moving;
}

int MCAPI_EnableAxis(short hCtlr, short axis, int on)
{
	AXIS(hCtlr, axis);
	if (!on)
		halt(a);
	a->on = on != 0;
	if (on && a->amp_faulted)
		a->fatal = a->ampfault = 1;
	return ERROR_SUCCESS;
}

int MCAPI_Stop(short hCtlr, short axis)
{
	AXIS(hCtlr, axis);
	halt(a);
	return ERROR_SUCCESS;
}

int MCAPI_Abort(short hCtlr, short axis)
{
	AXIS(hCtlr, axis);
	halt(a);
	a->on = 0;
	return ERROR_SUCCESS;
}

int MCAPI_SetPosition(short hCtlr, short axis, double position)
{
	AXIS(hCtlr, axis);
	halt(a);
	a->pos = a->target = position;
	return ERROR_SUCCESS;
}

/* Starts a move to position, which ends at a travel limit */
static int move(struct axis *a, double position)
{
	if (!a->on || a->mode != OM_POSITION || a->fatal)
		return ERROR_INVALID_STATE;
	halt(a);
	if (position != a->pos)
		a->dir_neg = position < a->pos;
	a->target = position;
	a->start = a->pos;
	a->end = fmax(-LIMIT, fmin(LIMIT, position));
	a->t0 = now();
	a->moving = 1;
	return ERROR_SUCCESS;
}

int MCAPI_MoveAbsolute(short hCtlr, short axis, double position)
{
	AXIS(hCtlr, axis);
	return move(a, position);
}

int MCAPI_MoveRelative(short hCtlr, short axis, double distance)
{
	AXIS(hCtlr, axis);
	return move(a, optimal(a, now()) + distance);
}

int MCAPI_GoHome(short hCtlr, short axis)
{
	AXIS(hCtlr, axis);
	return move(a, 0.0);
}
