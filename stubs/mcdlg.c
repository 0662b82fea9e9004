/* Stand-in for the controller's dialog library, mcdlg64.dll, which Mcdlg imports. The real
   dialogs are the maker's windows; these prompt on the terminal that the program was started
   from, on standard output and standard input. An empty answer keeps the value shown; end of
   input cancels. This is not the maker's code; see README.md. */
#include <stdio.h>
#include <stdlib.h>
#include <unistd.h>
#include "mcapi.h"

#define NameOnly 0x0001
#define DescOnly 0x0002
#define SDF_FLASH 0x0002
#define RDF_AUTO_INIT 0x0002
#define FLASH_FILE "mcflash.ini"	/* the controllers' flash, which outlasts the program */
#define DEFAULT_FILE "mcdlg.ini"

int GetPrivateProfileStringA(const char *app, const char *key, const char *def, char *out, int size, const char *file);
int WritePrivateProfileStringA(const char *app, const char *key, const char *value, const char *file);

static const char *controllers[][3] =	/* name, description, command-file extension */
{
	{ "Unknown", "Unknown controller", "cmd" },
	{ "PCI", "PCI bus controller", "pcc" },
	{ "USB", "USB controller", "usc" },
	{ "ISA", "ISA bus controller", "isc" },
};
static const char *modules[][2] =
{
	{ "None", "No module" },
	{ "SV", "Servo module" },
	{ "ST", "Stepper module" },
};
static const char *motors[] = { "servo", "open-loop stepper", "closed-loop stepper" };
#define CONTROLLER(type) controllers[(type) > 0 && (type) <= CT_ISA ? (type) : 0]
enum { ANY, NON_ZERO, POSITIVE };	/* the numbers that ask takes */

static char *describe(const char *const *names, int flags, char *buffer, int size)
{
	if (size > 0)
		snprintf(buffer, size, "%s%s%s", flags & DescOnly ? "" : names[0],
			flags & (NameOnly | DescOnly) ? "" : " ", flags & NameOnly ? "" : names[1]);
	return buffer;
}

char *MCDLG_ControllerDescEx(int type, int flags, char *buffer, int size)
{
	return describe(CONTROLLER(type), flags, buffer, size);
}

char *MCDLG_ModuleDescEx(int type, int flags, char *buffer, int size)
{
	static const char *unknown[] = { "Unknown", "Unknown module" };
	return describe(type >= 0 && type <= MODULE_STEPPER ? modules[type] : unknown, flags, buffer, size);
}

char *MCDLG_CommandFileExt(int type, int flags, char *buffer, int size)
{
	if (size > 0)
		snprintf(buffer, size, "%s", CONTROLLER(type)[2]);
	return buffer;
}

/* Reads a line of standard input, byte by byte so that nothing past it is taken; 0 at its end */
static int answer(char *line, int size)
{
	int n = 0, got;
	char ch = 0;
	fflush(stdout);
	while ((got = read(0, &ch, 1)) == 1 && ch != '\n')
		if (n < size - 1 && ch != '\r')
			line[n++] = ch;
	line[n] = 0;
	return got == 1 || n > 0;
}

/* Asks for a number, showing *value, until one that the rule takes is given; an empty answer
   keeps *value. Returns 0 when input ends. */
static int ask(const char *prompt, double *value, int rule)
{
	char line[64], *end;
	double v;
	for (;;)
	{
		printf("%s [%g]: ", prompt, *value);
		if (!answer(line, sizeof line))
		{
			printf("\n");
			return 0;
		}
		if (!*line)
			return 1;
		v = strtod(line, &end);
		if (end != line && !*end && (rule == ANY || v != 0) && (rule != POSITIVE || v > 0))
		{
			*value = v;
			return 1;
		}
	}
}

short MCDLG_SelectController(void *hwnd, short CurrentID, int flags, const char *title)
{
	const struct controller *c;
	char desc[64];
	double id = CurrentID;
	int i;
	printf("%s\n", title ? title : "Select Controller");
	for (i = 0; (c = mc_installed(i)); i++)
		printf("  ID %d  %s\n", c->id, MCDLG_ControllerDescEx(c->type, 0, desc, sizeof desc));
	return ask("Controller ID", &id, ANY) ? (short)id : -1;
}

int MCDLG_ControllerInfo(void *hwnd, short hCtlr, int flags, const char *title)
{
	struct controller *c = mc_controller(hCtlr);
	char desc[64];
	int i;
	if (!c)
		return ERROR_INVALID_HANDLE;
	printf("%s\nController ID %d: %s\n", title ? title : "Controller Info", c->id,
		MCDLG_ControllerDescEx(c->type, 0, desc, sizeof desc));
	for (i = 0; i < c->axes; i++)
		printf("  Axis %d: %s\n", i + 1, MCDLG_ModuleDescEx(c->axis[i].module, 0, desc, sizeof desc));
	return ERROR_SUCCESS;
}

int MCDLG_ConfigureAxis(void *hwnd, short hCtlr, short axis, int flags, const char *title)
{
	struct axis *a;
	char desc[64];
	int error = mc_axis(hCtlr, axis, &a);
	if (error)
		return error;
	printf("%s\nAxis %d: %s, %s motor\n", title ? title : "Configure Axis", axis,
		MCDLG_ModuleDescEx(a->module, 0, desc, sizeof desc), motors[a->motor]);
	ask("Speed (units per second)", &a->speed, POSITIVE);
	return ERROR_SUCCESS;
}

int MCDLG_Scaling(void *hwnd, short hCtlr, short axis, int flags, const char *title)
{
	struct axis *a;
	int error = mc_axis(hCtlr, axis, &a);
	if (error)
		return error;
	printf("%s\nAxis %d\n", title ? title : "Scaling", axis);
	ask("Scale", &a->scale, NON_ZERO);
	return ERROR_SUCCESS;
}

int MCDLG_AboutBox(void *hwnd, const char *title, int bitmap_id)
{
	printf("%s\nMotion control dialogs, terminal stand-in\n", title ? title : "About");
	return ERROR_SUCCESS;
}

int MCDLG_ListControllers(short *ids, short size)
{
	int i;
	for (i = 0; i < size; i++)
		ids[i] = mc_installed(i) ? mc_installed(i)->id : -1;
	return ERROR_SUCCESS;
}

int MCDLG_DownloadFile(void *hwnd, short hCtlr, int flags, const char *filename)
{
	struct controller *c = mc_controller(hCtlr);
	FILE *f;
	long n = 0;
	if (!c)
		return ERROR_INVALID_HANDLE;
	if (!filename || !(f = fopen(filename, "rb")))
		return ERROR_FILE;
	while (fgetc(f) != EOF)
		n++;
	fclose(f);
	printf("Downloaded %ld bytes of %s to controller %d\n", n, filename, c->id);
	return ERROR_SUCCESS;
}

/* Saves *value under key, or restores it when the file holds the key */
static void setting(const char *section, const char *key, double *value, const char *file, int save)
{
	char text[32];
	if (save)
	{
		snprintf(text, sizeof text, "%.17g", *value);
		WritePrivateProfileStringA(section, key, text, file);
	}
	else if (GetPrivateProfileStringA(section, key, "", text, sizeof text, file) > 0)
		*value = strtod(text, NULL);
}

/* The settings of one axis, or of every axis when axis is 0 */
static int axes(short hCtlr, short axis, int flash, const char *file, int save)
{
	struct controller *c = mc_controller(hCtlr);
	char section[48];
	int i;
	if (!c)
		return ERROR_INVALID_HANDLE;
	if (axis < 0 || axis > c->axes)
		return ERROR_INVALID_AXIS;
	file = flash ? FLASH_FILE : file ? file : DEFAULT_FILE;
	for (i = axis ? axis : 1; i <= (axis ? axis : c->axes); i++)
	{
		snprintf(section, sizeof section, "Controller %d Axis %d", c->id, i);
		setting(section, "Scale", &c->axis[i - 1].scale, file, save);
		setting(section, "Speed", &c->axis[i - 1].speed, file, save);
	}
	return ERROR_SUCCESS;
}

int MCDLG_SaveAxis(short hCtlr, short axis, int flags, const char *privateinifile)
{
	return axes(hCtlr, axis, flags & SDF_FLASH, privateinifile, 1);
}

int MCDLG_RestoreAxis(short hCtlr, short axis, int flags, const char *privateinifile)
{
	return axes(hCtlr, axis, flags & RDF_AUTO_INIT, privateinifile, 0);
}

/* Digital I/O channels start..end */
static int dio(short hCtlr, short start, short end, const char *file, int save)
{
	struct controller *c = mc_controller(hCtlr);
	char section[48], key[16];
	double value;
	int i;
	if (!c)
		return ERROR_INVALID_HANDLE;
	if (start < 1 || start > end || end > DIO_CHANNELS)
		return ERROR_INVALID_PARAMETER;
	snprintf(section, sizeof section, "Controller %d DigitalIO", c->id);
	for (i = start; i <= end; i++)
	{
		snprintf(key, sizeof key, "Channel%d", i);
		value = c->dio[i - 1];
		setting(section, key, &value, file ? file : DEFAULT_FILE, save);
		c->dio[i - 1] = value != 0;
	}
	return ERROR_SUCCESS;
}

int MCDLG_SaveDigitalIO(short hCtlr, short startchannel, short endchannel, const char *privateinifile)
{
	return dio(hCtlr, startchannel, endchannel, privateinifile, 1);
}

int MCDLG_RestoreDigitalIO(short hCtlr, short startchannel, short endchannel, const char *privateinifile)
{
	return dio(hCtlr, startchannel, endchannel, privateinifile, 0);
}
