/* Stand-in for M2M_RTU.dll, the native API of the RTU Center (not available here).
 * It keeps the RTU Center's event table in a file that every process maps (path from the
 * environment variable M2M_RTU_TABLE, default /tmp/m2m_rtu_table.bin): the center's side
 * (SET_*, _SET_*, Set_ConStatus) fills it, the clients' side (GET_*, WRITE_*) reads it and,
 * acting as the station, applies writes to the stored outputs. RTU_WakeUpAP starts the RTU Center
 * program (command from M2M_RTU_CENTER, default this checkout's built DTU_Center under mono),
 * RTU_CloseAP closes it, and Get_RTUWDT counts the seconds it has run. */
#include <errno.h>
#include <fcntl.h>
#include <signal.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/mman.h>
#include <sys/types.h>
#include <sys/wait.h>
#include <time.h>
#include <unistd.h>

enum { NOERROR, NOT_CONN, MB_DATA_FAILED, INIT_FAILED, STATIONID_OR_SLAVEID_ERR, NO_GPS, CHANNEL_NUMBER_ERROR };
#define MAX_STATION 1024
#define MAX_MB 11
#define NAME_SIZE 24

typedef struct {
    uint8_t name[NAME_SIZE];
    uint8_t slave, valid, di_n, do_n, ai_n, ao_n, cnt_n, ai_fmt, ao_fmt;
    uint8_t ai_type[32], ao_type[32];
    uint16_t engps;
    uint32_t di, dout;
    uint16_t ai[32], ao[32];
    uint32_t cnt[32];
} module_t;

typedef struct {
    uint32_t id, mb_num, module, name_len;
    uint8_t name[40];
    int32_t conn;
    int32_t dt[6];
    uint8_t gps[512];
    module_t mb[MAX_MB];
} station_t;

typedef struct {
    int32_t center_pid;
    uint32_t total;
    station_t st[MAX_STATION];
    int32_t ap_pid; /* the center that RTU_WakeUpAP started */
    int64_t since;  /* when the running center started or set the table up */
} table_t;

/* The layout of M2M_RTU.OPC_Total_Info. */
typedef struct {
    uint32_t uiStationID, uiModbus_Num, uiModule;
    uint8_t bModule_Name[40];
    uint32_t uiModule_Name_Len;
    uint8_t bModbus_Module_Name[MAX_MB * NAME_SIZE];
    uint8_t bSlave_ID[MAX_MB], bDI_Num[MAX_MB], bDO_Num[MAX_MB], bAI_Num[MAX_MB], bAO_Num[MAX_MB], bCounter_Num[MAX_MB], usEnGPS[MAX_MB];
} opc_info_t;

static table_t *tab;

static table_t *table(void)
{
    if (!tab) {
        const char *path = getenv("M2M_RTU_TABLE");
        int fd = open(path && *path ? path : "/tmp/m2m_rtu_table.bin", O_RDWR | O_CREAT, 0666);
        if (fd < 0 || ftruncate(fd, sizeof(table_t)) != 0) return NULL;
        void *p = mmap(NULL, sizeof(table_t), PROT_READ | PROT_WRITE, MAP_SHARED, fd, 0);
        close(fd);
        if (p != MAP_FAILED) tab = p;
    }
    return tab;
}

static int alive(pid_t pid)
{
    if (pid <= 0) return 0;
    waitpid(pid, NULL, WNOHANG); /* reaps a center that this process started and that has exited */
    return kill(pid, 0) == 0 || errno != ESRCH;
}

/* The table counts as set up while the center that set it up, or the one RTU_WakeUpAP started, is running. */
static table_t *ready(void)
{
    table_t *t = table();
    return t && (alive(t->center_pid) || alive(t->ap_pid)) ? t : NULL;
}

static station_t *station_by_id(table_t *t, uint32_t id)
{
    for (uint32_t i = 0; i < t->total && i < MAX_STATION; i++)
        if (t->st[i].id == id) return &t->st[i];
    return NULL;
}

static int name_eq(const module_t *m, const uint8_t *name)
{
    return memcmp(m->name, name, strnlen((const char *)m->name, NAME_SIZE)) == 0;
}

/* A module is found by station ID and slave ID, its name compared as far as the stored name goes. */
static int find_module(uint32_t id, const uint8_t *name, uint8_t slave, int need_valid, station_t **ps, module_t **pm)
{
    table_t *t = ready();
    if (!t) return INIT_FAILED;
    station_t *s = station_by_id(t, id);
    if (!s) return STATIONID_OR_SLAVEID_ERR;
    if (!s->conn) return NOT_CONN;
    for (uint32_t j = 0; j < s->mb_num && j < MAX_MB; j++) {
        module_t *m = &s->mb[j];
        if (m->slave != slave || !name_eq(m, name)) continue;
        if (need_valid && !m->valid) return MB_DATA_FAILED;
        if (ps) *ps = s;
        *pm = m;
        return NOERROR;
    }
    return STATIONID_OR_SLAVEID_ERR;
}

static uint32_t le32(const uint8_t *b) { return b[0] | b[1] << 8 | b[2] << 16 | (uint32_t)b[3] << 24; }

/* ---- clients' side ---- */

uint32_t GetDllVersion(void) { return 0x0351; }

uint32_t GetDllDate(uint8_t *libDate)
{
    strcpy((char *)libDate, "2026/12/13");
    return 0;
}

int GET_Total_Station_NUM(uint32_t *num)
{
    table_t *t = ready();
    if (!t) return INIT_FAILED;
    *num = t->total;
    return NOERROR;
}

int GET_StationID_Total_Info(uint32_t index, opc_info_t *info)
{
    table_t *t = ready();
    if (!t) return INIT_FAILED;
    if (index >= t->total || index >= MAX_STATION) return STATIONID_OR_SLAVEID_ERR;
    station_t *s = &t->st[index];
    memset(info, 0, sizeof *info);
    info->uiStationID = s->id;
    info->uiModbus_Num = s->mb_num;
    info->uiModule = s->module;
    memcpy(info->bModule_Name, s->name, 40);
    info->uiModule_Name_Len = s->name_len;
    for (int j = 0; j < MAX_MB; j++) {
        module_t *m = &s->mb[j];
        memcpy(info->bModbus_Module_Name + j * NAME_SIZE, m->name, NAME_SIZE);
        info->bSlave_ID[j] = m->slave;
        info->bDI_Num[j] = m->di_n;
        info->bDO_Num[j] = m->do_n;
        info->bAI_Num[j] = m->ai_n;
        info->bAO_Num[j] = m->ao_n;
        info->bCounter_Num[j] = m->cnt_n;
        info->usEnGPS[j] = (uint8_t)m->engps;
    }
    return s->conn ? NOERROR : NOT_CONN;
}

int GET_DateTime(uint32_t id, int *YY, int *Mon, int *DD, int *hh, int *mm, int *ss)
{
    table_t *t = ready();
    if (!t) return INIT_FAILED;
    station_t *s = station_by_id(t, id);
    if (!s) return STATIONID_OR_SLAVEID_ERR;
    *YY = s->dt[0]; *Mon = s->dt[1]; *DD = s->dt[2]; *hh = s->dt[3]; *mm = s->dt[4]; *ss = s->dt[5];
    return s->conn ? NOERROR : NOT_CONN;
}

int GET_Modbus_DI(uint32_t id, const uint8_t *name, uint8_t slave, uint64_t *value)
{
    module_t *m;
    int rc = find_module(id, name, slave, 1, NULL, &m);
    if (rc == NOERROR) *value = m->di;
    return rc;
}

int GET_Modbus_DI_Channel(uint32_t id, const uint8_t *name, uint8_t slave, uint8_t ch, uint8_t *value)
{
    module_t *m;
    int rc = find_module(id, name, slave, 1, NULL, &m);
    if (rc != NOERROR) return rc;
    if (ch >= m->di_n) return CHANNEL_NUMBER_ERROR;
    *value = (m->di >> ch) & 1;
    return NOERROR;
}

int GET_Modbus_DO(uint32_t id, const uint8_t *name, uint8_t slave, uint64_t *value)
{
    module_t *m;
    int rc = find_module(id, name, slave, 1, NULL, &m);
    if (rc == NOERROR) *value = m->dout;
    return rc;
}

int GET_Modbus_DO_Channel(uint32_t id, const uint8_t *name, uint8_t slave, uint8_t ch, uint8_t *value)
{
    module_t *m;
    int rc = find_module(id, name, slave, 1, NULL, &m);
    if (rc != NOERROR) return rc;
    if (ch >= m->do_n) return CHANNEL_NUMBER_ERROR;
    *value = (m->dout >> ch) & 1;
    return NOERROR;
}

int GET_Modbus_Counter_Channel(uint32_t id, const uint8_t *name, uint8_t slave, uint8_t ch, uint32_t *value)
{
    module_t *m;
    int rc = find_module(id, name, slave, 1, NULL, &m);
    if (rc != NOERROR) return rc;
    if (ch >= m->cnt_n) return CHANNEL_NUMBER_ERROR;
    *value = m->cnt[ch];
    return NOERROR;
}

int GET_Modbus_AI_Channel(uint32_t id, const uint8_t *name, uint8_t slave, uint8_t ch, uint8_t *fmt, uint8_t *type, uint16_t *value)
{
    module_t *m;
    int rc = find_module(id, name, slave, 1, NULL, &m);
    if (rc != NOERROR) return rc;
    if (ch >= m->ai_n) return CHANNEL_NUMBER_ERROR;
    *fmt = m->ai_fmt; *type = m->ai_type[ch]; *value = m->ai[ch];
    return NOERROR;
}

int GET_Modbus_AO_Channel(uint32_t id, const uint8_t *name, uint8_t slave, uint8_t ch, uint8_t *fmt, uint8_t *type, uint16_t *value)
{
    module_t *m;
    int rc = find_module(id, name, slave, 1, NULL, &m);
    if (rc != NOERROR) return rc;
    if (ch >= m->ao_n) return CHANNEL_NUMBER_ERROR;
    *fmt = m->ao_fmt; *type = m->ao_type[ch]; *value = m->ao[ch];
    return NOERROR;
}

int GET_Modbus_GPS(uint32_t id, const uint8_t *name, uint8_t slave, uint8_t *value)
{
    station_t *s;
    module_t *m;
    int rc = find_module(id, name, slave, 0, &s, &m);
    if (rc != NOERROR) return rc;
    if (!m->engps) return NO_GPS;
    memcpy(value, s->gps, strnlen((char *)s->gps, sizeof s->gps));
    return NOERROR;
}

int WRITE_Modbus_DO_Channel(uint32_t id, const uint8_t *name, uint8_t slave, uint8_t ch, uint8_t value)
{
    module_t *m;
    int rc = find_module(id, name, slave, 0, NULL, &m);
    if (rc != NOERROR) return rc;
    if (ch >= m->do_n) return CHANNEL_NUMBER_ERROR;
    m->dout = value ? m->dout | (1u << ch) : m->dout & ~(1u << ch);
    return NOERROR;
}

int WRITE_Modbus_DO(uint32_t id, const uint8_t *name, uint8_t slave, uint64_t value)
{
    module_t *m;
    int rc = find_module(id, name, slave, 0, NULL, &m);
    if (rc != NOERROR) return rc;
    m->dout = (uint32_t)value & (m->do_n >= 32 ? 0xFFFFFFFFu : (1u << m->do_n) - 1);
    return NOERROR;
}

int WRITE_Modbus_AO_Channel(uint32_t id, const uint8_t *name, uint8_t slave, uint8_t ch, uint16_t value)
{
    module_t *m;
    int rc = find_module(id, name, slave, 0, NULL, &m);
    if (rc != NOERROR) return rc;
    if (ch >= m->ao_n) return CHANNEL_NUMBER_ERROR;
    m->ao[ch] = value;
    return NOERROR;
}

int WRITE_Modbus_CountZero_Channel(uint32_t id, const uint8_t *name, uint8_t slave, uint8_t ch)
{
    module_t *m;
    int rc = find_module(id, name, slave, 0, NULL, &m);
    if (rc != NOERROR) return rc;
    if (ch >= m->cnt_n) return CHANNEL_NUMBER_ERROR;
    m->cnt[ch] = 0;
    return NOERROR;
}

int Get_RTUWDT(void)
{
    table_t *t = ready();
    return t ? (int)(time(NULL) - t->since) : 0;
}

int RTU_WakeUpAP(int mode)
{
    table_t *t = table();
    const char *cmd = getenv("M2M_RTU_CENTER");
    (void)mode;
    if (!t) return INIT_FAILED;
    if (ready()) return NOERROR;
    pid_t pid = fork();
    if (pid < 0) return INIT_FAILED;
    if (pid == 0) {
        setsid();
        for (int fd = 3; fd < 1024; fd++) close(fd);
        execl("/bin/sh", "sh", "-c", cmd && *cmd ? cmd : "mono \"" CHECKOUT "/DTU_Center/bin/Debug/DTU_Center.exe\"", (char *)NULL);
        _exit(127);
    }
    t->ap_pid = pid;
    t->since = time(NULL);
    return NOERROR;
}

uint32_t RTU_CloseAP(void)
{
    table_t *t = ready();
    if (!t) return INIT_FAILED;
    if (alive(t->center_pid)) kill(t->center_pid, SIGTERM);
    if (alive(t->ap_pid)) kill(-t->ap_pid, SIGTERM);
    for (int i = 0; i < 100 && ready(); i++) usleep(50000);
    return NOERROR;
}

/* ---- center's side ---- */

int SET_Total_Station_NUM(uint32_t num)
{
    table_t *t = table();
    if (!t) return INIT_FAILED;
    if (t->center_pid != getpid()) {
        memset(t, 0, sizeof *t);
        t->since = time(NULL);
    }
    t->center_pid = getpid();
    t->total = num > MAX_STATION ? MAX_STATION : num;
    return NOERROR;
}

int _SET_StationID_Total_Info(uint32_t index, uint32_t id, uint32_t mb_num, uint32_t module, const uint8_t *name, uint32_t name_len,
                              const uint8_t *slave, const uint8_t *do_n, const uint8_t *di_n, const uint8_t *ao_n, const uint8_t *ai_n,
                              const uint8_t *cnt_n, const uint16_t *option, const uint8_t *mb_name, const uint8_t *ao_type,
                              const uint8_t *ai_type, const uint8_t *ao_fmt, const uint8_t *ai_fmt)
{
    table_t *t = table();
    if (!t || index >= MAX_STATION) return STATIONID_OR_SLAVEID_ERR;
    station_t *s = &t->st[index];
    s->id = id;
    s->mb_num = mb_num > MAX_MB ? MAX_MB : mb_num;
    s->module = module;
    s->name_len = name_len;
    memset(s->name, 0, sizeof s->name);
    memcpy(s->name, name, name_len * 2 > sizeof s->name ? sizeof s->name : name_len * 2);
    for (int j = 0; j < MAX_MB; j++) {
        module_t *m = &s->mb[j];
        memcpy(m->name, mb_name + j * NAME_SIZE, NAME_SIZE);
        m->slave = slave[j]; m->di_n = di_n[j]; m->do_n = do_n[j]; m->ai_n = ai_n[j]; m->ao_n = ao_n[j]; m->cnt_n = cnt_n[j];
        m->engps = option[j];
        memcpy(m->ai_type, ai_type + j * 32, 32);
        memcpy(m->ao_type, ao_type + j * 32, 32);
        m->ai_fmt = ai_fmt[j]; m->ao_fmt = ao_fmt[j];
        m->valid = 1;
    }
    return NOERROR;
}

static module_t *set_module(uint32_t id, const uint8_t *name, uint8_t slave, uint8_t valid)
{
    table_t *t = table();
    station_t *s = t ? station_by_id(t, id) : NULL;
    for (uint32_t j = 0; s && j < s->mb_num && j < MAX_MB; j++)
        if (s->mb[j].slave == slave && name_eq(&s->mb[j], name)) {
            s->mb[j].valid = valid;
            return &s->mb[j];
        }
    return NULL;
}

int _SET_Modbus_DI(uint32_t id, const uint8_t *name, uint8_t slave, uint8_t valid, const uint8_t *data)
{
    module_t *m = set_module(id, name, slave, valid);
    if (!m) return STATIONID_OR_SLAVEID_ERR;
    m->di = le32(data);
    return NOERROR;
}

int _SET_Modbus_DO(uint32_t id, const uint8_t *name, uint8_t slave, uint8_t valid, const uint8_t *data)
{
    module_t *m = set_module(id, name, slave, valid);
    if (!m) return STATIONID_OR_SLAVEID_ERR;
    m->dout = le32(data);
    return NOERROR;
}

int _SET_Modbus_AI(uint32_t id, const uint8_t *name, uint8_t slave, uint8_t valid, const uint8_t *data)
{
    module_t *m = set_module(id, name, slave, valid);
    if (!m) return STATIONID_OR_SLAVEID_ERR;
    for (int i = 0; i < m->ai_n && i < 32; i++) m->ai[i] = data[2 * i] | data[2 * i + 1] << 8;
    return NOERROR;
}

int _SET_Modbus_AO(uint32_t id, const uint8_t *name, uint8_t slave, uint8_t valid, const uint8_t *data)
{
    module_t *m = set_module(id, name, slave, valid);
    if (!m) return STATIONID_OR_SLAVEID_ERR;
    for (int i = 0; i < m->ao_n && i < 32; i++) m->ao[i] = data[2 * i] | data[2 * i + 1] << 8;
    return NOERROR;
}

int _SET_Modbus_Counter(uint32_t id, const uint8_t *name, uint8_t slave, uint8_t valid, const uint8_t *data)
{
    module_t *m = set_module(id, name, slave, valid);
    if (!m) return STATIONID_OR_SLAVEID_ERR;
    for (int i = 0; i < m->cnt_n && i < 32; i++) m->cnt[i] = le32(data + 4 * i);
    return NOERROR;
}

int _SET_Modbus_GPS(uint32_t id, const uint8_t *name, uint8_t slave, uint8_t valid, const uint8_t *data)
{
    table_t *t = table();
    station_t *s = t ? station_by_id(t, id) : NULL;
    (void)name; (void)slave; (void)valid;
    if (!s) return STATIONID_OR_SLAVEID_ERR;
    memcpy(s->gps, data, sizeof s->gps);
    return NOERROR;
}

int SET_DateTime(uint32_t id, int YY, int Mon, int DD, int hh, int mm, int ss)
{
    table_t *t = table();
    station_t *s = t ? station_by_id(t, id) : NULL;
    if (!s) return STATIONID_OR_SLAVEID_ERR;
    s->dt[0] = YY; s->dt[1] = Mon; s->dt[2] = DD; s->dt[3] = hh; s->dt[4] = mm; s->dt[5] = ss;
    return NOERROR;
}

int Set_ConStatus(uint32_t id, int status)
{
    table_t *t = table();
    station_t *s = t ? station_by_id(t, id) : NULL;
    if (!s) return STATIONID_OR_SLAVEID_ERR;
    s->conn = status;
    return NOERROR;
}
